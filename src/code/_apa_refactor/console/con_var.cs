/*
 * Two layers of console variable. ConVar gives untyped access as int, float or string, plus an
 * untyped change event. ConVar<T> provides that access by passing its typed value through a
 * ConConverter<T>. Subtypes supply only GetValue and SetValue, and call RaiseValueChanged(T) when
 * a value really changes, which fires the typed event and then the untyped one.
 */
using System;

/// <summary>
/// Console variable with conversion to and from basic types
/// </summary>
public abstract class ConVar : ConBase
{
    public abstract int GetInt();
    public abstract float GetFloat();
    public abstract string GetString();
    public abstract string GetDefaultValue();

    public abstract bool SetInt(int value);
    public abstract bool SetFloat(float value);
    public abstract bool SetString(CharSpan value);

    public event Action<ConVar> ValueChanged;

    public ConVar(string name, string description, ConFlags flags) : base(name, description, flags)
    {
    }

    protected void RaiseValueChanged()
    {
        ValueChanged?.Invoke(this);
    }
}

/// <summary>
/// Typed console variable, values are converted with its converter
/// </summary>
public abstract class ConVar<T> : ConVar
{
    public readonly T DefaultValue;
    public readonly ConConverter<T> Converter;

    public abstract T GetValue();
    public abstract bool SetValue(T value);

    /// <summary>
    /// Hides the base event. A subscriber gets this typed event through a ConVar&lt;T&gt; reference
    /// and the untyped one through a ConVar reference.
    /// </summary>
    public new event ConVarChangedDelegate<T> ValueChanged;

    public T Value
    {
        get => GetValue();
        set => SetValue(value);
    }

    public ConVar(string name, string description, T defaultValue, ConFlags flags, ConConverter<T> converter) : base(name, description, flags)
    {
        DefaultValue = defaultValue;
        Converter = converter;
    }

    public sealed override int GetInt() => Converter.AsInt(GetValue());
    public sealed override float GetFloat() => Converter.AsFloat(GetValue());
    public sealed override string GetString() => Converter.AsString(GetValue());

    public sealed override bool SetInt(int value)
    {
        // Returns false when conversion fails or when SetValue sees no change. The error text is
        // dropped.
        return Converter.TryConvert(value, out T result, out string error) && SetValue(result);
    }

    public sealed override bool SetFloat(float value)
    {
        return Converter.TryConvert(value, out T result, out string error) && SetValue(result);
    }

    public sealed override bool SetString(CharSpan value)
    {
        return Converter.TryConvert(value, out T result, out string error) && SetValue(result);
    }

    /// <summary>
    /// The default is rendered as text through the same converter as the current value.
    /// </summary>
    public sealed override string GetDefaultValue() => Converter.AsString(DefaultValue);

    protected void RaiseValueChanged(T oldValue)
    {
        ValueChanged?.Invoke(this, oldValue);
        RaiseValueChanged();
    }
}
