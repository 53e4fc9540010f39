using System;
using Newtonsoft.Json.Linq;

/// <summary>Saved value of any type: the value together with its type, restored to that type by <see cref="Load"/>.</summary>
[Serializable]
public struct DynamicValue
{
    public string Type;
    public object Value;

    public DynamicValue(object value)
    {
        var type = value?.GetType();
        Type = type != null ? type.FullName + ", " + type.Assembly.GetName().Name : null;
        Value = value;
    }

    /// <summary>The value as its original type (after deserialization it may be stored as another type).</summary>
    public object Load()
    {
        var type = Type != null ? System.Type.GetType(Type) : null;
        if (Value == null || type == null || type.IsInstanceOfType(Value))
            return Value;
        if (Value is JToken token)
            return token.ToObject(type);
        if (type.IsEnum)
            return Enum.ToObject(type, Value);
        return Convert.ChangeType(Value, type, System.Globalization.CultureInfo.InvariantCulture);
    }
}
