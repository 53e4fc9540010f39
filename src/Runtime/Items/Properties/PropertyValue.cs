using System;

/// <summary>Value of a property: a number (an int or a float), a text or an object, with its type.</summary>
[Serializable]
public readonly struct PropertyValue : IEquatable<PropertyValue>
{
    /// <summary>Where the value is kept: numbers as a double, which holds any int and float exactly.</summary>
    public readonly struct ValueStorage
    {
        public readonly double Number;
        public readonly object ObjectValue;

        public ValueStorage(double number, object objectValue)
        {
            Number = number;
            ObjectValue = objectValue;
        }
    }

    public static readonly PropertyValue Null = default;

    public readonly PropertyType Type;
    public readonly ValueStorage Storage;

    private PropertyValue(PropertyType type, ValueStorage storage)
    {
        Type = type;
        Storage = storage;
    }

    public bool IsNull => Type == PropertyType.None;
    public int Int => (int)Storage.Number;
    public float Float => (float)Storage.Number;
    public string String => Storage.ObjectValue as string;
    public object ObjectValue => Storage.ObjectValue;
    public object Object => Storage.ObjectValue;

    public static PropertyValue FromInt(int value) => new PropertyValue(PropertyType.Int, new ValueStorage(value, null));
    public static PropertyValue FromFloat(float value) => new PropertyValue(PropertyType.Float, new ValueStorage(value, null));
    public static PropertyValue FromString(string value) => value == null ? Null : new PropertyValue(PropertyType.String, new ValueStorage(0, value));
    public static PropertyValue FromObject(object value) => value == null ? Null : new PropertyValue(PropertyType.Object, new ValueStorage(0, value));

    public static implicit operator PropertyValue(int value) => FromInt(value);
    public static implicit operator PropertyValue(float value) => FromFloat(value);
    public static implicit operator PropertyValue(string value) => FromString(value);
    public static implicit operator PropertyValue(UnityEngine.Object value) => FromObject(value);

    /// <summary>The value as the given type: numbers as int or float, anything as its text; a null value stays null.</summary>
    public PropertyValue Convert(PropertyType type)
    {
        if (Type == type || IsNull)
            return this;
        switch (type)
        {
            case PropertyType.Int: return FromInt(Type == PropertyType.Float ? (int)Math.Round(Storage.Number) : int.TryParse(String, out int i) ? i : 0);
            case PropertyType.Float: return FromFloat(Type == PropertyType.Int ? Int : float.TryParse(String, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float f) ? f : 0f);
            case PropertyType.String: return FromString(ToString());
            case PropertyType.Object: return FromObject(Type == PropertyType.String ? Storage.ObjectValue : null);
            default: return Null;
        }
    }

    /// <summary>The value as T when it is of the given type; throws when it is not.</summary>
    public T GetValue<T>(PropertyType type)
    {
        if (Type != type)
            throw new InvalidOperationException($"Property value is {Type}, not {type}");
        return (T)Boxed;
    }

    /// <summary>The value as T when it is of the given type, else the default value.</summary>
    public T GetValueOrDefault<T>(PropertyType type, T defaultValue) => Type == type && Boxed is T value ? value : defaultValue;

    private object Boxed => Type == PropertyType.Int ? Int : Type == PropertyType.Float ? (object)Float : Storage.ObjectValue;

    public bool Equals(PropertyValue other) => Type == other.Type && Storage.Number == other.Storage.Number && Equals(Storage.ObjectValue, other.Storage.ObjectValue);
    public override bool Equals(object obj) => obj is PropertyValue other && Equals(other);
    public override int GetHashCode() => HashCode.Combine(Type, Storage.Number, Storage.ObjectValue);
    public static bool operator ==(PropertyValue a, PropertyValue b) => a.Equals(b);
    public static bool operator !=(PropertyValue a, PropertyValue b) => !a.Equals(b);

    public override string ToString() => Type >= PropertyType.String ? Storage.ObjectValue?.ToString() : IsNull ? "null" : Storage.Number.ToString(System.Globalization.CultureInfo.InvariantCulture);
}
