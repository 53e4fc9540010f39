// Names of the button modes in other versions of the scripts: the same flags.
global using ButtonMode = ButtonFlags;
global using ButtonDisplayMode = ButtonFlags;
global using FlagsEx = ButtonFlags;
using System;

/// <summary>Space drawn before or after an inspector button.</summary>
public enum ButtonSpacing
{
    None,
    Before,
    After,
}

/// <summary>Inspector button calling the method, available in the modes of <see cref="Flags"/> (in any mode when none is set).</summary>
[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
public class ButtonAttribute : Attribute
{
    public ButtonFlags Flags;
    public string Name;
    public string Tooltip;
    public int Order;
    public ButtonSpacing Spacing;
    public float SpacingSize;

    public string description { get => Tooltip; set => Tooltip = value; }

    public ButtonAttribute() { }

    /// <summary>The named parameters are the other versions' forms: a mode, a play-mode-only switch, a spacing or an info text.</summary>
    public ButtonAttribute(ButtonFlags flags = ButtonFlags.None, string name = null, string tooltip = null, int order = 0,
        ButtonFlags mode = ButtonFlags.None, ButtonFlags displayMode = ButtonFlags.None, bool runtimeOnly = false,
        bool onPlayMode = false, bool requireRuntime = false, float spacing = 0, string info = null)
    {
        Flags = flags | mode | displayMode | (runtimeOnly || onPlayMode || requireRuntime ? ButtonFlags.PlayMode : ButtonFlags.None);
        Name = name;
        Tooltip = tooltip ?? info;
        Order = order;
        if (spacing > 0)
            (Spacing, SpacingSize) = (ButtonSpacing.Before, spacing);
    }

    public ButtonAttribute(ButtonSpacing spacing, string name = null) => (Spacing, Name) = (spacing, name);
}

/// <summary>Inspector button over a string array property: the getter lists the choices, the setter receives the chosen one.</summary>
[AttributeUsage(AttributeTargets.Property)]
public class MenuButtonAttribute : ButtonAttribute
{
    public MenuButtonAttribute(ButtonFlags flags = ButtonFlags.None) : base(flags) { }
}
