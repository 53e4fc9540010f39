/*
 * Integer console variables, built like the float ones. ConFieldInt stores a value limited by
 * MathUtil.Clamp to MinValue..MaxValue, and ConPropertyInt writes through delegates under the same
 * limit. SetValue returns true only when the value actually changes.
 */
using System;


public class ConFieldInt : ConField<int>
{
    public readonly int MinValue;
    public readonly int MaxValue;

    public ConFieldInt(string name, int defaultValue, ConFlags flags, string description, int minValue = int.MinValue, int maxValue = int.MaxValue, Action<int> callback = null) : base(name, defaultValue, flags, description, ConConverterInt.Instance)
    {
        MinValue = minValue;
        MaxValue = maxValue;
        if (callback != null)
            ValueChanged += (x, v) => callback(x.Value);
    }

    public override bool SetValue(int value)
    {
        int newValue = MathUtil.Clamp(value, MinValue, MaxValue);
        if (newValue == m_value)
            return false;

        int oldValue = m_value;
        m_value = newValue;
        RaiseValueChanged(oldValue);

        return true;
    }
}

public class ConPropertyInt : ConProperty<int>
{
    public readonly int MinValue;
    public readonly int MaxValue;

    public ConPropertyInt(string name, int defaultValue, ConFlags flags, string description, Func<int> getter, Action<int> setter, int minValue = int.MinValue, int maxValue = int.MaxValue) : base(name, defaultValue, flags, description, getter, setter, ConConverterInt.Instance)
    {
        MinValue = minValue;
        MaxValue = maxValue;
    }

    /// <summary>
    /// Leaving out the setter makes the property read-only, so every SetValue returns false.
    /// </summary>
    public ConPropertyInt(string name, int defaultValue, ConFlags flags, string description, Func<int> getter) : this(name, defaultValue, flags, description, getter, null)
    {
    }

    public override bool SetValue(int value)
    {
        if (m_setter == null)
            return false;
        // The current value is compared with the clamped request. A request outside the range that
        // clamps to the current value therefore does nothing.
        int oldValue = m_getter();
        var newValue = MathUtil.Clamp(value, MinValue, MaxValue);
        if (newValue == oldValue)
            return false;
        m_setter(newValue);
        RaiseValueChanged(oldValue);
        return true;
    }
}
