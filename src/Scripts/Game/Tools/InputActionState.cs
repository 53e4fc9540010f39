/// <summary>State of a tool's input from the values set each update: actuated (held), triggered (pressed with the last value).</summary>
public struct InputActionState
{
    public bool IsActuated { get; private set; }
    public bool Triggered { get; private set; }

    public void SetValue(bool actuated)
    {
        Triggered = actuated && !IsActuated;
        IsActuated = actuated;
    }
}
