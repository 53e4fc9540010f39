using System.Collections.Generic;
using UnityEngine;

/// <summary>Stable id of an object of the scene: saved games and the network refer to the object by it.</summary>
[DisallowMultipleComponent]
public class SceneObjectIdentifier : MonoBehaviour
{
    [SerializeField, ReadOnlyField]
    private GUID m_id;

    public GUID Id => m_id;

    protected virtual void Awake() => SceneObjectRuntimeIds.Register(this);

    protected virtual void OnDestroy() => SceneObjectRuntimeIds.Unregister(this);
}

/// <summary>The scene objects present at runtime, by id.</summary>
public static class SceneObjectRuntimeIds
{
    private static readonly Dictionary<GUID, SceneObjectIdentifier> m_lookup = new Dictionary<GUID, SceneObjectIdentifier>();

    public static DictionaryReader<GUID, SceneObjectIdentifier> Lookup => m_lookup;

    /// <summary>Null when no object of the scene has the id.</summary>
    public static SceneObjectIdentifier Get(GUID id) => m_lookup.TryGetValue(id, out var result) ? result : null;

    internal static void Register(SceneObjectIdentifier sceneObject)
    {
        if (m_lookup.TryGetValue(sceneObject.Id, out var other) && other != null && other != sceneObject)
            Debug.LogError($"Scene object id {sceneObject.Id} of {sceneObject.name} is already used by {other.name}", sceneObject);
        m_lookup[sceneObject.Id] = sceneObject;
    }

    internal static void Unregister(SceneObjectIdentifier sceneObject)
    {
        if (m_lookup.TryGetValue(sceneObject.Id, out var registered) && registered == sceneObject)
            m_lookup.Remove(sceneObject.Id);
    }
}
