/*
 * Combinable bit flags: None is zero and each other member is one bit.
 */
using System;

[Flags]
public enum AiStorageFlags
{
    None = 0,
    Hidden = 1,
    Persistent = 2,
    NotNull = 4,
}
