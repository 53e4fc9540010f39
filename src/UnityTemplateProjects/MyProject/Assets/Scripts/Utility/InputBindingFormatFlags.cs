using System;

[Flags]
public enum InputBindingFormatFlags
{
    None = 0,
    /// <summary>Short names of the keys and sticks.</summary>
    Short = 1,
}
