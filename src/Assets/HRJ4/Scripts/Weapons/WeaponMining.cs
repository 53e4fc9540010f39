/*
 * Mines ore deposits hit by a weapon, on the server only. It credits the user's inventory, tags
 * the mining event with the hit position and a player flag, and broadcasts the event by RPC.
 */
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Hit handler that is capable of mining ore deposits. Sends mining event over the network.
/// </summary>
public class WeaponMining : WeaponHitHandler
{
    public float MiningAmount
    {
        get { return m_miningAmount; }
        set { m_miningAmount = value; }
    }

    public float MiningEfficiency
    {
        get { return m_miningEfficiency; }
        set { m_miningEfficiency = value; }
    }

#pragma warning disable 0169, 0414
    [SerializeField]
    private float m_miningAmount = 5f;

    [SerializeField]
    private float m_miningEfficiency = 1f;
#pragma warning restore 0169, 0414

    public override bool Handle(ref HitData hitData)
    {
        // Every condition must hold: the server is running, the weapon and collider exist, the
        // user has an inventory, a deposit is found in the hit object or its parents, and the
        // deposit still has yield.
        if (NetworkServer.active && hitData.Weapon != null && hitData.Collider != null &&
            hitData.Weapon.UserInventory != null && hitData.ColliderObject.TryGetComponentInParent(out IDeposit hit) &&
            hit.Yield > 0)
        {
            // A positive amount is rounded but never drops below 1: 0.3 becomes 1 and 5 stays 5.
            // Zero or a negative amount gives 0.
            int amount = m_miningAmount > 0 ? Mathf.Max(1, Mathf.RoundToInt(m_miningAmount)) : 0;
            MiningEvent info = hit.Mine(amount, m_miningEfficiency, hitData.Weapon.User.netIdentity, hitData.Weapon.UserInventory, null);
            info.Location = hitData.Position;
            info.Flags |= MiningFlags.Player;
            info.SendRpc();
        }

        // Returns false whether or not anything was mined.
        return false;
    }
}
