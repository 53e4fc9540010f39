using System.Collections.Generic;

/// <summary>Saved children of an <see cref="ExplicitPersistence"/>, each under its key.</summary>
public class DataExplicitGameObjects : DataComponent
{
    public List<DataGameObject> Objects = new List<DataGameObject>();

    public DataGameObject Get(string key) => TryGet(key, out var result) ? result : null;

    public bool TryGet(string key, out DataGameObject result)
    {
        result = Objects.Find(s => s != null && s.ObjectId == key);
        return result != null;
    }

    public DataGameObject GetOrAdd(string key)
    {
        if (!TryGet(key, out var result))
            Objects.Add(result = new DataGameObject { ObjectId = key });
        return result;
    }

    public bool Remove(string key, out DataGameObject result) => TryGet(key, out result) && Objects.Remove(result);
}
