/// <summary>State of a structure's animation (<see cref="StructureAnimation"/>).</summary>
public enum StructureState
{
    InitialState,
    Opening,
    Opened,
    Closing,
    Closed,
    Dead,
}
