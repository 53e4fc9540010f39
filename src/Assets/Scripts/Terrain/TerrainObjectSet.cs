/*
 * Abstract terrain object set asset that, after inspector validation, raises the static Updated
 * event with itself through EditorUtils.DelayCall.
 */
using System;
using UnityEngine;

public abstract class TerrainObjectSet : ScriptableObject
{
    public static event Action<TerrainObjectSet> Updated;

    public virtual void OnValidate()
    {
        Action<TerrainObjectSet> handler = Updated;
        if (handler != null)
        {
            EditorUtils.DelayCall(() =>
            {
                handler(this);
            });
        }
    }
}
