using System;

/// <summary>
/// Events a <see cref="Weapon"/> raises; a flag set so receivers can pick several.
/// </summary>
[Flags]
public enum WeaponEventKind
{
    None = 0,
    Attack = 1 << 0,
    AttackAbort = 1 << 1,
    Abort = 1 << 2,
    Fire = 1 << 3,
    Reload = 1 << 4,
    Aim = 1 << 5,
    Hip = 1 << 6,
}

public delegate void WeaponEventDelegate(WeaponEventKind eventType, ref AmmoStats stats);
