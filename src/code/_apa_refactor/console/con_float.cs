/*
 * Float console variables with an inclusive range. ConFieldFloat keeps the value, and
 * ConPropertyFloat forwards it to getter and setter delegates. Both run the input through
 * MathUtil.Clamp with MinValue and MaxValue before comparing.
 */
using System;


public class ConFieldFloat: ConField<float>
{
    public readonly float MinValue;
    public readonly float MaxValue;

    public ConFieldFloat(string name, float defaultValue, ConFlags flags, string description, float minValue = float.MinValue, float maxValue = float.MaxValue) : base(name, defaultValue, flags, description, ConConverterFloat.Instance)
    {
        MinValue = minValue;
        MaxValue = maxValue;
    }

    public override bool SetValue(float value)
    {
        // Clamping before the comparison makes an out-of-range request that lands on the current
        // value a no-op. For example, with MaxValue 20 and a value of 20, SetValue(25) yields 20
        // and returns false without an event.
        float newValue = MathUtil.Clamp(value, MinValue, MaxValue);
        if (newValue == m_value)
            return false;

        float oldValue = m_value;
        m_value = newValue;
        RaiseValueChanged(oldValue);

        return true;
    }
}

public class ConPropertyFloat : ConProperty<float>
{
    public readonly float MinValue;
    public readonly float MaxValue;

    public ConPropertyFloat(string name, float defaultValue, ConFlags flags, string description, Func<float> getter, Action<float> setter, float minValue = float.MinValue, float maxValue = float.MaxValue) : base(name, defaultValue, flags, description, getter, setter, ConConverterFloat.Instance)
    {
        MinValue = minValue;
        MaxValue = maxValue;
    }

    public ConPropertyFloat(string name, float defaultValue, ConFlags flags, string description, Func<float> getter) : this(name, defaultValue, flags, description, getter, null)
    {
    }

    public override bool SetValue(float value)
    {
        if (m_setter == null)
            return false;
        // The old value is read from the getter before the setter runs, so listeners receive it.
        float oldValue = m_getter();
        var newValue = MathUtil.Clamp(value, MinValue, MaxValue);
        if (newValue == oldValue)
            return false;
        m_setter(newValue);
        RaiseValueChanged(oldValue);
        return true;
    }
}
