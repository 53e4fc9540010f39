/// <summary>
/// Pairs an AiNodeId with AiEventArgs, where Kind tags the event and Argument carries an untyped
/// object payload.
/// </summary>
public struct AiEvent {
    public AiNodeId Id;
    public AiEventArgs Args;

    public AiEvent(AiNodeId id, AiEventArgs args) {
        Id = id;
        Args = args;
    }
}

public struct AiEventArgs {
    public AiEventKind Kind;
    public object Argument;

    public AiEventArgs(AiEventKind kind, object arg) {
        Kind = kind;
        Argument = arg;
    }
}
