/*
 * Replays an animator trigger on clients: the server calls SendRpc with an object's identity and a
 * trigger hash, and each receiver sets that trigger on the object's Animator if it has one.
 */
using UnityEngine;
using UnityEngine.Networking;

public static class AnimatorTriggerRpc
{
    private static StaticRpcCall<NetworkIdentity, int> m_animatorTriggerRpc =
        new StaticRpcCall<NetworkIdentity, int>(data => OnAnimationTriggerReceived(data.Item1, data.Item2), true);

    [RuntimeInitializeOnLoadMethod]
    private static void Init()
    {
    }

    public static void SendRpc(NetworkIdentity identity, int hash)
    {
        // Only the server sends, so on a client the call does nothing.
        if (NetworkServer.active)
        {
            m_animatorTriggerRpc.CallRpc(identity, hash, null);
        }
    }

    public static void OnAnimationTriggerReceived(NetworkIdentity identity, int hash)
    {
        if (identity.TryGetComponent(out Animator animator))
        {
            animator.SetTrigger(hash);
        }
    }
}
