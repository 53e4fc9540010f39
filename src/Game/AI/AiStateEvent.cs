/*
 * Carries an AI state and an optional target identity across the network, packing the state as a
 * variable-length uint.
 */
using UnityEngine.Networking;

public struct AiStateEvent : INetworkSerializable
{
    public AiStateEnum State;
    public NetworkIdentity Target;

    public AiStateEvent(AiStateEnum state, NetworkIdentity target)
    {
        State = state;
        Target = target;
    }

    void INetworkSerializable.Serialize(NetworkWriter writer)
    {
        writer.WritePackedUInt32((uint)State);
        writer.WriteNetworkIdentity(Target);
    }

    void INetworkSerializable.Deserialize(NetworkReader reader)
    {
        // Reads must mirror Serialize's order: state first, then target.
        State = (AiStateEnum)reader.ReadPackedUInt32();
        Target = reader.ReadNetworkIdentity();
    }
}

public static class AiStateEventExtensions
{
    /// <summary>
    /// Taken by ref so the raise acts on the caller's own event struct; the target defaults to
    /// null.
    /// </summary>
    public static void Raise(this ref AiEvent<AiStateEvent> eventInstance, AiStateEnum state, NetworkIdentity target = null)
    {
        eventInstance.Raise(new AiStateEvent(state, target));
    }
}
