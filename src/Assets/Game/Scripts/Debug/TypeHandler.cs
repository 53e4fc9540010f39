/// <summary>
/// Converts console text to and from a value of T. The four subclasses wrap the standard bool,
/// float and int parsing and pass strings through unchanged. TryParse returns false instead of
/// throwing on bad input, and the variable handler reports that as a parse error.
/// </summary>
public abstract class TypeHandler<T>
{
    public abstract bool TryParse(string str, out T value);
    public abstract string ToString(T value);
}

public class TypeHandlerBool : TypeHandler<bool>
{
    public override bool TryParse(string str, out bool value)
    {
        return bool.TryParse(str, out value);
    }

    public override string ToString(bool value)
    {
        return value.ToString();
    }
}

public class TypeHandlerFloat : TypeHandler<float>
{
    public override bool TryParse(string str, out float value)
    {
        // Parses with the current culture, so the decimal separator follows the machine's locale;
        // "0.5" can fail where a comma is expected.
        return float.TryParse(str, out value);
    }

    public override string ToString(float value)
    {
        // Formats with the current culture as well, matching what TryParse accepts.
        return value.ToString();
    }
}

public class TypeHandlerInt : TypeHandler<int>
{
    public override bool TryParse(string str, out int value)
    {
        return int.TryParse(str, out value);
    }

    public override string ToString(int value)
    {
        return value.ToString();
    }
}

public class TypeHandlerString : TypeHandler<string>
{
    public override bool TryParse(string str, out string value)
    {
        // Any text is accepted. Since Execute splits on spaces, a string variable only ever
        // receives the single word after the name.
        value = str;
        return true;
    }

    public override string ToString(string value)
    {
        return value;
    }
}
