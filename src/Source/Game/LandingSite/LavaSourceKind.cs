/// <summary>Kind of a <see cref="LavaSource"/>; the HUD counts the sources of each kind.</summary>
public enum LavaSourceKind
{
    Instant,
}
