/// <summary>
/// Kind of an event queued on an AiThread: the thread's own stop/restart, a user event for a node,
/// or the end of a child thread reported to its owner node.
/// </summary>
public enum AiEventKind
{
    User,
    SystemStop,
    SystemRestart,
    ThreadSuccess,
    ThreadFailure,
    ThreadStop,
}
