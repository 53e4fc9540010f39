using System;

/// <summary>Icon and color of an inspector help box.</summary>
public enum HelpBoxMessageType
{
    Info,
    Warning,
    Error,
}

/// <summary>Help box in the inspector: the fixed message, or the value of the string property it marks (none while empty).</summary>
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Method, AllowMultiple = true)]
public class HelpBoxAttribute : Attribute
{
    public string Message;
    public int Order;
    public HelpBoxMessageType MessageType = HelpBoxMessageType.Info;

    public HelpBoxAttribute(string message = null, int order = 0, HelpBoxMessageType type = HelpBoxMessageType.Info)
    {
        Message = message;
        Order = order;
        MessageType = type;
    }

    public HelpBoxAttribute(int order) => Order = order;
}

/// <summary>Space of a fixed size (pixels) before the member in the inspector; horizontal between buttons of a row.</summary>
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Method)]
public class FixedSpaceAttribute : Attribute
{
    public readonly bool Horizontal;
    public readonly float Size;

    public FixedSpaceAttribute(float size = 6) => Size = size;
    public FixedSpaceAttribute(bool horizontal, float size) => (Horizontal, Size) = (horizontal, size);
}

/// <summary>Space taking the free room before the member (pushes the following buttons to the end of the row).</summary>
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Method)]
public class FlexibleSpaceAttribute : Attribute { }

/// <summary>Number edited with a slider between the limits.</summary>
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
public class SliderAttribute : Attribute
{
    public readonly float Min;
    public readonly float Max;
    public readonly int Order;

    public SliderAttribute(double min, double max, int order = 0) => (Min, Max, Order) = ((float)min, (float)max, order);
}

/// <summary>Bool property edited with a toggle in the inspector.</summary>
[AttributeUsage(AttributeTargets.Property)]
public class ToggleAttribute : Attribute
{
    public readonly int Order;

    public ToggleAttribute(int order = 0) => Order = order;
}

/// <summary>Shows the member only while the named member (of the given type when static elsewhere) has the value.</summary>
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Method, AllowMultiple = true)]
public class DisplayIfAttribute : Attribute
{
    public readonly string MemberName;
    public readonly object Value;
    public readonly Type DeclaringType;

    public DisplayIfAttribute(string memberName, object value, Type declaringType = null)
    {
        MemberName = memberName;
        Value = value;
        DeclaringType = declaringType;
    }
}

/// <summary>Shows a non-serialized member (its current value) in the inspector.</summary>
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
public class ShowInInspectorAttribute : Attribute { }

/// <summary>Heading drawn above the member in the inspector.</summary>
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Method)]
public class TitleAttribute : Attribute
{
    public readonly string Title;

    public TitleAttribute(string title) => Title = title;
}

/// <summary>Inspector options of a collection field.</summary>
[Flags]
public enum OptionFlags
{
    None = 0,
    /// <summary>Offers sorting the elements.</summary>
    Sort = 1,
}

[AttributeUsage(AttributeTargets.Field)]
public class OptionsAttribute : Attribute
{
    public readonly OptionFlags Flags;

    public OptionsAttribute(OptionFlags flags) => Flags = flags;
}
