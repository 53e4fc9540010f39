/*
 * Bit flags describing a target hit, combinable in one byte.
 */
using System;

[Flags]
public enum TargetHitFlags : byte
{
    None = 0,
    Friendly = 1,
    Critital = 2,
    LongRange = 4,
}
