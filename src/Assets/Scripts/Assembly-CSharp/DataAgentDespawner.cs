/*
 * Data component describing how an agent is despawned; TryLoadTarget resolves the target
 * transform.
 */
using UnityEngine;

public class DataAgentDespawner : DataComponent
{
    public ObjectReference Spawner;

    public bool HasTarget;

    public bool UseAbsolutePosition;

    public ObjectReference Target;

    public Vector3 Offset;

    public float Distance;

    /// <summary>
    /// Absolute mode returns true with a null transform; otherwise true only when Target loads.
    /// </summary>
    public bool TryLoadTarget(out Transform target)
    {
        if (UseAbsolutePosition)
        {
            target = null;
            return true;
        }

        if (Target.TryLoadReference(out GameObject go))
        {
            target = go.transform;
            return true;
        }

        target = null;
        return false;
    }
}
