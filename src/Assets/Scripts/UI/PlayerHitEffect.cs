/*
 * Sends the hit effect only to the client connection that owns this object.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class PlayerHitEffect : HitEffectBase
{
    protected override void GetTargets(List<NetworkConnection> targets)
    {
        targets.Add(netIdentity.connectionToClient);
    }
}
