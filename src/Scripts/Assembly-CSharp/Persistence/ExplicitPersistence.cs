/*
 * Saves and loads a fixed list of child objects under string keys. Save writes each present
 * child's data tagged with its key, and Load finds the child again by that key. GetChildren
 * reports the listed children so the parent's own data leaves them out.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>Children of a prefab that are saved one by one under fixed keys (see <see cref="DataExplicitGameObjects"/>).</summary>
[DisallowMultipleComponent]
public class ExplicitPersistence : MonoBehaviour, IPersistentBehaviour<DataExplicitGameObjects>, IPersistentHierarchy
{
    [Serializable]
    public struct Entry
    {
        public string Key;
        public GameObject Value;
    }

    [SerializeField]
    private Entry[] m_objects = EmptyArray<Entry>.Value;

    public bool TryGetIndex(GameObject obj, out int index)
    {
        // When an object is listed twice, the first entry wins; the index is -1 when it is not
        // listed at all.
        index = Array.FindIndex(m_objects, s => s.Value == obj);
        return index >= 0;
    }

    public bool TryGet(string key, out GameObject obj)
    {
        int index = Array.FindIndex(m_objects, s => s.Key == key);
        obj = index >= 0 ? m_objects[index].Value : null;
        // An entry whose object is missing counts as not found, even when its key matches.
        return obj != null;
    }

    void IPersistentBehaviourBase<DataExplicitGameObjects>.Save(DataExplicitGameObjects data)
    {
        data.Objects.Clear();
        foreach (var entry in m_objects)
        {
            if (entry.Value == null)
                continue;
            var childData = entry.Value.Save(entry.Key);
            // Children with nothing to save are left out of the data, so Load never touches them.
            if (childData.ShouldSave)
                data.Objects.Add(childData);
        }
    }

    void IPersistentBehaviour<DataExplicitGameObjects>.Load(DataExplicitGameObjects data)
    {
        foreach (var childData in data.Objects)
        {
            if (childData == null)
                continue;
            // A saved key with no matching object only logs a warning; the remaining children
            // still load.
            if (TryGet(childData.ObjectId, out var child))
                child.Load(childData);
            else
                Debug.LogWarning($"Saved child {childData.ObjectId} not found in {name}", this);
        }
    }

    void IPersistentHierarchy.GetChildren(HashSet<GameObject> results)
    {
        foreach (var entry in m_objects)
        {
            if (entry.Value != null)
                results.Add(entry.Value);
        }
    }
}
