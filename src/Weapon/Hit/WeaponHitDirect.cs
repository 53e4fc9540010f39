using Rock.Attributes;
using UnityEngine.Networking;
using UnityEngine;

/// <summary>
/// Basic hit script, which calls hit effects and then deals damage directly as is.
/// </summary>
public class WeaponHitDirect : WeaponHitHandler
{
    public override bool Handle(ref HitData hitData)
    {
        HitHelper.Apply(ref hitData, netIdentity);
        return true;
    }
}
