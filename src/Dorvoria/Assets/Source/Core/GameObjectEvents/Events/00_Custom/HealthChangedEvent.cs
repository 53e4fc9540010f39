/// <summary>
/// Describes one change of a Health's level, with both levels stored as fractions of MaxHP;
/// ChangeHP turns the change into HP, e.g. going from 0.5 to 0.3 with MaxHP 10 gives -2.
/// </summary>
public struct HealthChangedEvent
{
    public Health Sender;
    public float OriginalHealthLevel;
    public float NewHealthLevel;
    public float MaxHP;

    public float ChangeHP => (NewHealthLevel - OriginalHealthLevel) * MaxHP;

    public HealthChangedEvent(Health sender, float originalHealthLevel, float newHealthLevel, float maxHp)
    {
        Sender = sender;
        OriginalHealthLevel = originalHealthLevel;
        NewHealthLevel = newHealthLevel;
        MaxHP = maxHp;
    }
}
