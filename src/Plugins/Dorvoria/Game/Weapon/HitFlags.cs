/*
 * Hit kinds as combinable flags; Direct is another name for DirectHit.
 */
using System;

[Flags]
public enum HitFlags
{
    None = 0,
    DirectHit = 1,
    Direct = DirectHit,
    Explosion = 2,
}
