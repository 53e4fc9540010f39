/*
 * Exposes a value held elsewhere as a console variable: reads always call the getter, and writes,
 * whether through Value or through a parsed console argument, go to the inherited SetValue.
 * Without a setter, the variable is flagged read only and every write is refused with a log
 * message.
 */
using System;

/// <summary>
/// Console variable that reads and writes its value through a getter and a setter
/// </summary>
public abstract class ConProperty<T> : ConVar<T>
{
    protected Func<T> m_getter;
    protected Action<T> m_setter;

    /// <summary>
    /// Hides the base Value with new, so this accessor applies only through a ConProperty
    /// reference.
    /// </summary>
    public new T Value
    {
        get => m_getter();
        set
        {
            if (m_setter == null)
            {
                Console_old.Log("Cannot set read only cvar " + Name);
                return;
            }
            SetValue(value);
        }
    }

    /// <summary>
    /// The ReadOnly flag is worked out from the setter before the base constructor receives the
    /// flags.
    /// </summary>
    public ConProperty(string name, T defaultValue, ConFlags flags, string description, Func<T> getter, Action<T> setter, ConConverter<T> converter) : base(name, description, defaultValue, CreateFlags(flags, setter != null), converter)
    {
        m_getter = getter;
        m_setter = setter;
    }

    public override void Execute(in CommandArgs args)
    {
        // Without arguments print the current value
        if (args.Count == 0)
        {
            Console_old.Log(Name + ": " + GetString() + " (def: " + GetDefaultValue() + ")");
            return;
        }

        if (m_setter == null)
        {
            Console_old.Log("Cannot set read only cvar " + Name);
            return;
        }

        // Only the first argument is parsed, and a failure without a message still logs "invalid
        // format".
        if (!Converter.TryConvert(args[0], out T value, out string error))
        {
            if (error == null)
                error = "invalid format";
            Console_old.Log(string.Format("Error parsing '{0}' to {1}: {2}", args[0], typeof(T).Name, error));
            return;
        }

        SetValue(value);
    }

    public sealed override T GetValue() => m_getter();

    // Properties without a setter are read only
    private static ConFlags CreateFlags(ConFlags flags, bool isWritable)
    {
        if (!isWritable)
            flags |= ConFlags.ReadOnly;
        return flags;
    }
}
