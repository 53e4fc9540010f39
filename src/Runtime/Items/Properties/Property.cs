using System;
using System.Text;
using UnityEngine;

/// <summary>Kind of value a property holds: a number, or an object (an item, a stat definition).</summary>
public enum PropertyType
{
    None,
    Int,
    Float,
    String,
    Object,
}

/// <summary>A named value that items and objects carry in a <see cref="PropertySet"/> (an item stat, a quest requirement group).</summary>
public class Property : Definition
{
    [SerializeField]
    private PropertyType m_type = PropertyType.Float;

    [SerializeField]
    private string m_displayName;

    [SerializeField, TextArea]
    private string m_description;

    [SerializeField, Tooltip("Kept out of the texts that list properties")]
    private bool m_internal;

    [SerializeField, Tooltip("Writes the value in texts, a plain number when none")]
    private PropertyFormatter m_formatter;

    [SerializeField, Tooltip("Format of the value when there is no formatter")]
    private string m_format = "0.##";

    /// <summary>Type of the values the property holds.</summary>
    public PropertyType Type => m_type;

    public string Name => string.IsNullOrEmpty(m_displayName) ? name : m_displayName;

    public string Description => m_description;

    public bool IsInternal => m_internal;

    public void Format(PropertyValue value, string format, StringBuilder output)
    {
        if (m_formatter != null)
            m_formatter.Format(value, string.IsNullOrEmpty(format) ? m_format : format, output);
        else if (value.Type == PropertyType.String || value.Type == PropertyType.Object)
            output.Append(value.ObjectValue is UnityEngine.Object obj ? obj.name : value.ObjectValue?.ToString());
        else
            output.Append(value.Float.ToString(string.IsNullOrEmpty(format) ? m_format : format, System.Globalization.CultureInfo.InvariantCulture));
    }
}

/// <summary>Limits the properties the inspector offers for a property set to the given type (e.g. item stats).</summary>
[AttributeUsage(AttributeTargets.Field)]
public sealed class PropertyTypeAttribute : PropertyAttribute
{
    public readonly Type Type;

    public PropertyTypeAttribute(Type type)
    {
        Type = type;
    }
}
