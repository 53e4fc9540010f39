using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Base class for weapon effects which needs to sync with network
/// </summary>
public abstract class WeaponEventReceiverBase : NetworkBehaviour
{
    private byte m_componentIndex;

    protected virtual void Awake()
    {
        m_componentIndex = (byte)this.GetComponentIndex();
    }

    protected void CallRpc(Weapon weapon)
    {
        WeaponEventReceiverRpc.Call(weapon, m_componentIndex);
    }

    protected void CallRpc(Weapon weapon, NetworkConnection target)
    {
        WeaponEventReceiverRpc.Call(target, weapon, m_componentIndex);
    }

    public virtual void HandleRpc()
    {
    }
}
