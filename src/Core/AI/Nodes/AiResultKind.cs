/// <summary>
/// What a node tells its AiThread: nothing changed, still running, finished, or run (or restart) a child node.
/// </summary>
public enum AiResultKind
{
    None,
    Progress,
    Success,
    Failure,
    Child,
    /// <summary>
    /// Like Child, but the child node is run again from its start.
    /// </summary>
    RestartChild,
}
