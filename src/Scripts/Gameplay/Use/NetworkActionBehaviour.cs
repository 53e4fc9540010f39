/*
 * Base class for networked components that expose use actions. It holds a UseEventStore created
 * lazily, and it offers static helpers that find a behaviour on a NetworkIdentity by component
 * index.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Scripting;

public abstract class NetworkActionBehaviour : NetworkBehaviour, IUseActionProvider
{
    public abstract UseActionList Actions { get; }

    private UseEventStore m_store;

    public UseEventStore GetEvents(bool create = true)
    {
        // With create set to false, the result is null if no caller has requested the store
        // before.
        if(create && m_store == null)
            m_store = new UseEventStore();

        return m_store;
    }

    public static int GetComponentIndex(NetworkActionBehaviour behaviour)
    {
        return behaviour.GetComponentIndex();
    }

    public static bool TryGet(NetworkIdentity identity, int componentIndex, out NetworkActionBehaviour result)
    {
        if(identity == null)
        {
            Debug.LogError("Identity not found when handling NetworkActionBehaviour message");
            result = null;
            return false;
        }

        // A missing match is logged with the object and net id, and the method returns false
        // rather than throwing.
        result = identity.gameObject.GetComponentByIndex<NetworkActionBehaviour>(componentIndex);

        if(result == null)
        {
            Debug.LogError($"NetworkActionBehaviour[{componentIndex}] not found on {identity.gameObject}, net id {identity.netId}",
                identity.gameObject);
        }

        return result != null;
    }
}
