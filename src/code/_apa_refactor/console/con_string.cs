/*
 * String console variables. ConFieldString holds its own text, and ConPropertyString forwards to
 * delegates. No range applies, the check is string value equality, and null is accepted.
 */
using System;


public class ConFieldString : ConField<string>
{
    public ConFieldString(string name, string defaultValue, ConFlags flags, string description, Action<string> callback = null) : base(name, defaultValue, flags, description, ConConverterString.Instance)
    {
        if (callback != null)
            ValueChanged += (x, v) => callback(x.Value);
    }

    public override bool SetValue(string value)
    {
        // Assigning equal text returns false and raises no event.
        if (m_value == value)
            return false;

        string oldValue = m_value;
        m_value = value;
        RaiseValueChanged(oldValue);

        return true;
    }
}

public class ConPropertyString : ConProperty<string>
{
    public ConPropertyString(string name, string defaultValue, ConFlags flags, string description, Func<string> getter, Action<string> setter) : base(name, defaultValue, flags, description, getter, setter, ConConverterString.Instance)
    {
    }

    public ConPropertyString(string name, string defaultValue, ConFlags flags, string description, Func<string> getter) : this(name, defaultValue, flags, description, getter, null)
    {
    }

    /// <summary>
    /// Takes a string and skips the converter, unlike the inherited SetString that takes a
    /// CharSpan.
    /// </summary>
    public bool SetString(string value) => SetValue(value);

    public override bool SetValue(string value)
    {
        // Without a setter the property cannot change.
        if (m_setter == null)
            return false;
        string oldValue = m_getter();
        if (value == oldValue)
            return false;
        m_setter(value);
        RaiseValueChanged(oldValue);
        return true;
    }
}
