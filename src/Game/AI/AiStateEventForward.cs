/*
 * Owns the Rng used for AI voice selection. Each instance seeds it locally in Awake, and the
 * initial network snapshot then overwrites client seeds with the server's.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;
using Random = Unity.Mathematics.Random;

public class AiStateEventForward : NetworkEventForward<AiStateEvent, SerializableStructSerializer<AiStateEvent>>
{
    [NonSerialized]
    public Random Rng;

    protected override void Awake()
    {
        base.Awake();
        Rng = new Random((uint)(Time.time * 100000) ^ (uint)GetInstanceID());
    }

    public override bool OnSerialize(NetworkWriter writer, bool initialState)
    {
        if (initialState)
        {
            writer.WriteUInt32(Rng.state);
            return true;
        }

        // Later updates write nothing, so after the snapshot each peer advances Rng only through
        // its own calls.
        return false;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        if (initialState)
        {
            Rng.state = reader.ReadUInt32();
        }
    }
}
