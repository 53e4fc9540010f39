/// <summary>
/// A node that writes its own lines (and gizmos) into the brain debug view instead of just its name.
/// </summary>
public interface IAiNodeDebug
{
    /// <summary>
    /// Takes the data as a read-only reference; the node cannot change it.
    /// </summary>
    void DebugDraw(in AiBrainDebugData data);
}
