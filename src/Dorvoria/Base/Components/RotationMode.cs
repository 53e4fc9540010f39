/// <summary>
/// How a <see cref="PathFollow"/> orients along its path.
/// </summary>
public enum RotationMode
{
    Tangent,
    Fixed,
    DefaultUp,
    NodeSlerp,
    NodeSquad,
    Focus,
}
