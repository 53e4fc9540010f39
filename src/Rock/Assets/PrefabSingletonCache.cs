using UnityEngine;

/// <summary>One live instance per prefab (a photo camera, a menu): made the first time it is asked for, again once destroyed.</summary>
public class PrefabSingletonCache
{
    public static readonly PrefabSingletonCache Instance = new PrefabSingletonCache();

    private readonly Dictionary<GameObject, GameObject> m_instances = new Dictionary<GameObject, GameObject>();

    public GameObject GetPrefabInstance(GameObject prefab) => GetPrefabInstance(prefab, out _);

    public GameObject GetPrefabInstance(GameObject prefab, out bool isNew)
    {
        isNew = !m_instances.TryGetValue(prefab, out var instance) || instance == null;
        if (isNew)
            m_instances[prefab] = instance = Object.Instantiate(prefab);
        return instance;
    }
}
