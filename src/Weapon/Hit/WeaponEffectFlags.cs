using System;

/// <summary>
/// How a weapon effect is spawned; the low bits (MaxHits) hold how many hits of one shot spawn it (0: all).
/// </summary>
[Flags]
public enum WeaponEffectFlags
{
    None = 0,
    MaxHits = 0xF,
    AsChild = 1 << 4,
    Direction = 1 << 5,
    ReflectedDirection = 1 << 6,
    HitDirection = 1 << 7,
    WorldUp = 1 << 8,
}
