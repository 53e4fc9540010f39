using System;
using UnityEngine;

// Inspector drawing hints of the Rock framework (metadata only).

// Shows an enum field as a set of flags.
public class EnumFlagAttribute : PropertyAttribute { }

// Shows an integer field as a mask of the values of an enum (bit N for the value N, see EnumMask<T>).
public class EnumMaskAttribute : PropertyAttribute
{
    public readonly Type EnumType;

    public EnumMaskAttribute(Type enumType) { EnumType = enumType; }
}

// Shows an integer field as a row of bits.
public class BitFieldAttribute : PropertyAttribute { }

// Labels and tooltips of the two lists of an ObjectList field.
public class ObjectListAttribute : PropertyAttribute
{
    public readonly string EnabledLabel;
    public readonly string DisabledLabel;
    public readonly string EnabledTooltip;
    public readonly string DisabledTooltip;

    public ObjectListAttribute(string enabledLabel, string disabledLabel, string enabledTooltip = null, string disabledTooltip = null)
    {
        EnabledLabel = enabledLabel;
        DisabledLabel = disabledLabel;
        EnabledTooltip = enabledTooltip;
        DisabledTooltip = disabledTooltip;
    }
}
