using System.Collections.Generic;

/// <summary>Saved children of an <see cref="ExplicitPersistence"/>, each under its key.</summary>
public class DataExplicitGameObjects : DataComponent
{
    public List<DataGameObject> Objects = new List<DataGameObject>();

    public bool TryGet(string key, out DataGameObject result)
    {
        result = Objects.Find(s => s != null && s.ObjectId == key);
        return result != null;
    }

    public bool Remove(string key, out DataGameObject result) => TryGet(key, out result) && Objects.Remove(result);
}
