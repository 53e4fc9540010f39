/*
 * Boolean console variables. ConFieldBool stores its own value, while ConPropertyBool reads and
 * writes outside state through delegates. Both report a change only when the new value differs,
 * passing the old value to RaiseValueChanged.
 */
using System;


public class ConFieldBool : ConField<bool>
{
    public ConFieldBool(string name, bool defaultValue, ConFlags flags, string description, int minValue = int.MinValue, int maxValue = int.MaxValue, Action<bool> callback = null) : base(name, defaultValue, flags, description, ConConverterBool.Instance)
    {
        if (callback != null)
            ValueChanged += (x, v) => callback(x.Value);
    }

    public override bool SetValue(bool newValue)
    {
        if (newValue == m_value)
            return false;

        bool oldValue = m_value;
        m_value = newValue;
        RaiseValueChanged(oldValue);

        return true;
    }
}

public class ConPropertyBool : ConProperty<bool>
{
    public ConPropertyBool(string name, bool defaultValue, ConFlags flags, string description, Func<bool> getter, Action<bool> setter) : base(name, defaultValue, flags, description, getter, setter, ConConverterBool.Instance)
    {
    }

    /// <summary>
    /// Chooses between two parameterless actions, so true and false can map to separate calls.
    /// </summary>
    public ConPropertyBool(string name, bool defaultValue, ConFlags flags, string description, Func<bool> getter, Action setterTrue, Action setterFalse) : this(name, defaultValue, flags, description, getter, v => (v ? setterTrue : setterFalse)())
    {
    }

    /// <summary>
    /// With no setter the property is read-only, and SetValue returns false.
    /// </summary>
    public ConPropertyBool(string name, bool defaultValue, ConFlags flags, string description, Func<bool> getter) : this(name, defaultValue, flags, description, getter, null)
    {
    }

    public override bool SetValue(bool newValue)
    {
        if (m_setter == null)
            return false;
        // The old value comes from the getter because the property stores nothing itself.
        bool oldValue = m_getter();
        if (newValue == oldValue)
            return false;
        m_setter(newValue);
        RaiseValueChanged(oldValue);
        return true;
    }
}
