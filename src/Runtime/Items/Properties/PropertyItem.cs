/*
 * Pairs a property with its value as an immutable struct. It is compared by both parts and written
 * through the property's own formatting when used as a format argument.
 */
using System;
using System.Text;

/// <summary>A property with its value, as a property set holds it.</summary>
[Serializable]
public readonly struct PropertyItem : IEquatable<PropertyItem>, IFormattableValue
{
    public readonly Property Property;
    public readonly PropertyValue PropertyValue;

    public PropertyItem(Property property, PropertyValue value)
    {
        Property = property;
        PropertyValue = value;
    }

    /// <summary>The value written by the property's formatter, as a format argument.</summary>
    public Subformat<PropertyItem> Subformat => this;

    void IFormattableValue.Write(FormatArgs format, StringBuilder result)
    {
        // With no property, nothing is written. The raw format text goes to the property, which
        // falls back to its own format when that text is empty.
        if (Property != null)
            Property.Format(PropertyValue, format.Raw, result);
    }

    public bool Equals(PropertyItem other) => Property == other.Property && PropertyValue == other.PropertyValue;
    public override bool Equals(object obj) => obj is PropertyItem other && Equals(other);
    public override int GetHashCode() => HashCode.Combine(Property, PropertyValue);
    public static bool operator ==(PropertyItem a, PropertyItem b) => a.Equals(b);
    public static bool operator !=(PropertyItem a, PropertyItem b) => !a.Equals(b);
}
