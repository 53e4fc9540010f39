/// <summary>State of a tool's input action for the frame: triggered this frame, actuated (held).</summary>
public struct InputActionState
{
    public bool Triggered;
    public bool IsActuated;
}
