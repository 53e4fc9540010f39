using System;

/// <summary>How a displayed member is shown in the inspector.</summary>
[Flags]
public enum DisplayFlags
{
    None = 0,
    ReadOnly = 1,
    ShowInDebugger = 2,
}

/// <summary>Colors of the inspector palette, used to tint displayed members.</summary>
public enum ColorPalette
{
    None,
    Steel,
}

/// <summary>Shows a property, field or method result in the inspector.</summary>
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Method)]
public class DisplayAttribute : Attribute
{
    public string Name;
    public string Tooltip;
    public int Order;
    public bool Editable = true;
    public DisplayFlags Flags;
    public ColorPalette Color;

    public DisplayAttribute() { }
    public DisplayAttribute(int order) => Order = order;
    public DisplayAttribute(string name) => Name = name;
    public DisplayAttribute(string name, int order) : this(name) => Order = order;
    public DisplayAttribute(string name, string tooltip) : this(name) => Tooltip = tooltip;
    public DisplayAttribute(DisplayFlags flags) => Flags = flags;
    public DisplayAttribute(ColorPalette color) => Color = color;
}

/// <summary>Shows a member in the inspector only in play mode.</summary>
public class DisplayPlayAttribute : DisplayAttribute
{
    public DisplayPlayAttribute() { }
    public DisplayPlayAttribute(int order) : base(order) { }
    public DisplayPlayAttribute(string name, int order) : base(name, order) { }
    public DisplayPlayAttribute(string name, string tooltip) : base(name, tooltip) { }
}

/// <summary>Shows the displayed value itself instead of expanding its content.</summary>
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
public class DisplaySelfAttribute : Attribute { }

/// <summary>Serialized field shown in the inspector but not editable.</summary>
[AttributeUsage(AttributeTargets.Field)]
public class ReadOnlyFieldAttribute : Attribute { }

/// <summary>Reference field which may stay empty.</summary>
[AttributeUsage(AttributeTargets.Field)]
public class OptionalAttribute : Attribute { }

/// <summary>Draws the field (or each array element) on a single line.</summary>
[AttributeUsage(AttributeTargets.Field)]
public class SingleLineAttribute : Attribute { }

/// <summary>Height of the field in the inspector, in pixels.</summary>
[AttributeUsage(AttributeTargets.Field)]
public class HeightAttribute : Attribute
{
    public readonly int Height;

    public HeightAttribute(int height) => Height = height;
}

/// <summary>Starts a new group of members in the inspector.</summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method)]
public class GroupBreakAttribute : Attribute { }

/// <summary>Name of array elements in the inspector: a fixed name or a format of an element field ({0}) and the index ({1}).</summary>
[AttributeUsage(AttributeTargets.Field)]
public class ElementNameAttribute : Attribute
{
    public readonly string FieldName;
    public readonly string Format;

    public ElementNameAttribute(string name) => Format = name;

    public ElementNameAttribute(string fieldName, string format)
    {
        FieldName = fieldName;
        Format = format;
    }
}

/// <summary>Integer field holding one layer index.</summary>
[AttributeUsage(AttributeTargets.Field)]
public class SingleLayerAttribute : Attribute { }

/// <summary>Object field that must reference an object of the given type (usually an interface).</summary>
[AttributeUsage(AttributeTargets.Field)]
public class RefTypeAttribute : Attribute
{
    public readonly Type Type;
    public readonly bool AllowSelf;
    public readonly bool AllowNull;

    public RefTypeAttribute(Type type, bool allowSelf = true, bool allowNull = false)
    {
        Type = type;
        AllowSelf = allowSelf;
        AllowNull = allowNull;
    }
}

/// <summary>Draws an array or list as a reorderable list.</summary>
[AttributeUsage(AttributeTargets.Field)]
public class ReorderableListAttribute : Attribute
{
    public bool SingleLine;
    public bool Draggable = true;
    public bool AllowSelection = true;
    public int MaxIndent = -1;
    public string Title;
    public float[] Widths;
}
