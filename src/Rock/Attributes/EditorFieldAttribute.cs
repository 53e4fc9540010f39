using System;

/// <summary>Property editable in the inspector, in the modes the flags allow.</summary>
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
public class EditorFieldAttribute : Attribute
{
    public readonly ButtonFlags Flags;

    public EditorFieldAttribute() { }
    public EditorFieldAttribute(ButtonFlags flags) => Flags = flags;
}
