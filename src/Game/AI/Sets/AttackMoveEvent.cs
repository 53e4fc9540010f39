/*
 * Relays an attack move choice from server to clients. SendRpc sends the source identity and the
 * move index only while the server is active. Each receiver raises an AttackMoveEvent on the
 * source's GameObjectEvents, which AttackMoveSet handles.
 */
using UnityEngine.Networking;

public class AttackMoveEvent
{
    public int AttackMoveIndex;
    
    public AttackMoveEvent(int index)
    {
        AttackMoveIndex = index;
    }
}

public static class AttackMoveEventRpc
{
    private static StaticRpcCall<NetworkIdentity, int> m_rpcEvent = new(
        data => OnRpcAttackMoveEventReceived(data.Item1, data.Item2), false, 1, 0);

    [UnityEngine.RuntimeInitializeOnLoadMethod]
    private static void Init()
    {
        // Dummy call to trigger static initialize 
    }
    
    public static void SendRpc(NetworkIdentity source, int index)
    {
        if (NetworkServer.active)
            m_rpcEvent.CallRpc(source, index, null);
    }
    
    public static void OnRpcAttackMoveEventReceived(NetworkIdentity source, int index)
    {
        // An object without GameObjectEvents drops the event silently.
        if (source.TryGetComponent(out GameObjectEvents events))
        {
            var eventInstance = new AttackMoveEvent(index);
            events.Raise(ref eventInstance);
        }
    }
}
