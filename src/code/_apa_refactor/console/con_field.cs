/// <summary>
/// Console variable that stores its own value
/// </summary>
public abstract class ConField<T> : ConVar<T>
{
    protected T m_value;

    /// <summary>
    /// Hides ConVar&lt;T&gt;.Value so that reads go straight to the field. Writes still use the
    /// subtype's SetValue.
    /// </summary>
    public new T Value
    {
        get => m_value;
        set => SetValue(value);
    }

    public ConField(string name, T defaultValue, ConFlags flags, string description, ConConverter<T> converter) : base(name, description, defaultValue, flags, converter)
    {
        m_value = defaultValue;
    }

    public override void Execute(in CommandArgs args)
    {
        // Without arguments print the current value
        if (args.Count == 0)
        {
            Console_old.Log(Name + ": " + GetString() + " (def: " + GetDefaultValue() + ")");
            return;
        }

        // Only the first argument is parsed, and any further ones are ignored.
        if (!Converter.TryConvert(args[0], out T value, out string error))
        {
            if (error == null)
                error = "invalid format";
            Console_old.Log(string.Format("Error parsing '{0}' to {1}: {2}", args[0], typeof(T).Name, error));
            return;
        }

        // The typed SetValue may clamp the value, or return false when nothing changed. Neither
        // case is reported to the console.
        SetValue(value);
    }

    public sealed override T GetValue() => m_value;
}
