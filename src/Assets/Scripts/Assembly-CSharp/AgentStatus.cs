/// <summary>
/// Where a NavMeshMovement is on its way to the destination.
/// </summary>
public enum AgentStatus
{
    NoDestination,
    CalculatingPath,
    InvalidPath,
    Moving,
    Stopping,
    ReachedDestination,
    Paused,
}
