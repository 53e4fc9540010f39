/// <summary>
/// What dealt the damage; damage filters, kill events and analytics sort by it.
/// </summary>
public enum DamageType
{
    Unknown,
    Physical,
    Melee,
    Explosive,
    Heat,
    Lava,
    Eruption,
    Water,
    Shutdown,
    Healing,
}
