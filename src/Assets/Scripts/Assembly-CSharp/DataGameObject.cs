using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>Saved state of a game object: the data of its persistent components, in the order the components are found.</summary>
public class DataGameObject : Data
{
    /// <summary>Name the object is saved under (a player id, a prefab or scene object id, a child's key).</summary>
    public string ObjectId;

    /// <summary>Id that saved <see cref="ObjectReference"/> values use to refer to this object, 0 when nothing does.</summary>
    [JsonSkipDefaultValue]
    public int ReferenceId;

    public bool IsEnabled = true;

    public List<DataComponent> Components = new List<DataComponent>();

    /// <summary>False when there is nothing to restore: the object keeps the state it starts with.</summary>
    public virtual bool ShouldSave => !IsEnabled || Components.Count > 0;

    public T GetComponent<T>() where T : DataComponent => TryGetComponentIndex(out T result, out _) ? result : null;

    public bool TryGetComponent<T>(out T result) where T : DataComponent => TryGetComponentIndex(out result, out _);

    public bool TryGetComponentIndex<T>(out T result, out int index) where T : DataComponent
    {
        for (index = 0; index < Components.Count; index++)
        {
            if (Components[index] is T component)
            {
                result = component;
                return true;
            }
        }
        result = null;
        index = -1;
        return false;
    }

    public T GetOrAddComponent<T>() where T : DataComponent, new()
    {
        if (!TryGetComponent(out T result))
            Components.Add(result = new T());
        return result;
    }
}
