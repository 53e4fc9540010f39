using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Directs target hit event to <see cref="ActiveUsers"/> only.
/// </summary>
public class TurretControllerHitEffect : HitEffectBase
{
    [NotNull]
    [SerializeField]
    private ActiveUsers m_users;

    protected override void GetTargets(List<NetworkConnection> targets)
    {
        foreach (NetworkReference<User> user in m_users.Users)
        {
            targets.Add(user.Value.connectionToClient);
        }
    }
}
