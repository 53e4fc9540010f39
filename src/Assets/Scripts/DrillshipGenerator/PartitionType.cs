/// <summary>What the generator puts in a floor or wall slot of a segment: nothing, a full partition or one with a hole (ladder, door).</summary>
public enum PartitionType
{
    None,
    Full,
    Hole,
}
