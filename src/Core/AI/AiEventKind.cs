/// <summary>Kind of an event queued on an AiThread.</summary>
public enum AiEventKind
{
    User,
    SystemStop,
    SystemRestart,
    /// <summary>
    /// These three kinds report how a thread ended: success, failure or stop.
    /// </summary>
    ThreadSuccess,
    ThreadFailure,
    ThreadStop,
}
