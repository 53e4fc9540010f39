/// <summary>
/// Byte-valued outcome with presets None (0) and Part (1); a bool converts implicitly, false to
/// None and true to Part.
/// </summary>
public struct CooperativeResult
{
    public static readonly CooperativeResult None = new CooperativeResult();
    public static readonly CooperativeResult Part = new CooperativeResult(1);

    public byte Value;

    public CooperativeResult(byte value)
    {
        Value = value;
    }

    public static implicit operator CooperativeResult(bool value)
    {
        if (value == false)
            return None;

        return Part;
    }
}
