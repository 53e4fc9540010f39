using UnityEngine;

/// <summary>Saving and loading of game objects, components and references through the current <see cref="PersistentContext"/>.</summary>
public static class PersistenceExtensions
{
    public static DataGameObject Save(this GameObject obj, string objectId = null)
    {
        DataGameObject data = null;
        obj.Save(ref data);
        data.ObjectId = objectId;
        return data;
    }

    /// <summary>Saves into the given data, created when null (under the given object id when there is one).</summary>
    public static void Save<T>(this GameObject obj, ref T data, string objectId = null) where T : DataGameObject, new()
    {
        var result = data ?? new T();
        PersistentContext.Use(context => context.SaveObject(obj, result));
        if (objectId != null) result.ObjectId = objectId;
        data = result;
    }

    /// <summary>Saves an instance of an exposed prefab together with the prefab's asset id; null when there is no instance.</summary>
    public static void Save(this ExposedPrefab instance, ref DataInstantiatedPrefab data)
    {
        if (instance == null)
        {
            data = null;
            return;
        }
        instance.gameObject.Save(ref data);
        data.ObjectId = instance.AssetId.ToString();
    }

    public static void Load(this GameObject obj, DataGameObject data)
    {
        PersistentContext.Use(context => context.LoadObject(obj, data));
    }

    /// <summary>Saves the object on its own (a drillship exported to a file): references to other objects are not kept.</summary>
    public static DataGameObject SaveStandalone(this GameObject obj, string objectId = null)
    {
        var data = new DataGameObject { ObjectId = objectId };
        var context = new PersistentContext();
        context.Run(() => context.SaveObject(obj, data));
        return data;
    }

    /// <summary>Loads data saved on its own into the object, with late and post loads done at once; gives the object back.</summary>
    public static GameObject LoadStandalone(this GameObject obj, DataGameObject data)
    {
        var context = new PersistentContext();
        context.Run(() => context.LoadObject(obj, data));
        return obj;
    }

    /// <summary>Saves an object of the scene under its scene object id; null when it has none.</summary>
    public static DataSceneObject SaveSceneObject(this GameObject obj)
    {
        if (!obj.TryGetComponent(out SceneObjectIdentifier sceneId))
        {
            Debug.LogWarning($"Scene object {obj.name} not saved, it has no {nameof(SceneObjectIdentifier)}", obj);
            return null;
        }

        DataSceneObject data = null;
        obj.Save(ref data);
        data.ObjectId = sceneId.Id.ToString();
        return data;
    }

    public static void LoadSceneObject(this DataSceneObject data)
    {
        var sceneObject = GUID.TryParse(data.ObjectId, out var id) ? SceneObjectRuntimeIds.Get(id) : null;
        if (sceneObject == null)
        {
            Debug.LogWarning($"Saved scene object not found in the scene: {data.ObjectId}");
            return;
        }
        sceneObject.gameObject.Load(data);
        sceneObject.gameObject.SetActive(data.IsEnabled);
    }

    /// <summary>Data of a single persistent component, null when it has none to save.</summary>
    public static DataComponent Save(this IPersistentBehaviour behaviour)
    {
        DataComponent result = null;
        PersistentContext.Use(context => result = context.SaveComponent(behaviour));
        return result;
    }

    /// <summary>Loads data into a single persistent component; loaded is false when the data is not of the component's type.</summary>
    public static void Load(this IPersistentBehaviour behaviour, DataComponent data, out bool loaded)
    {
        loaded = data != null && PersistentContext.GetDataType(behaviour.GetType()) == data.GetType();
        if (loaded)
            PersistentContext.Use(context => context.LoadCustom(behaviour, data));
    }

    public static ObjectReference SaveReference(this Component component) => SaveReference(component != null ? component.gameObject : null);

    public static ObjectReference SaveReference(this GameObject obj) => (PersistentContext.Current ?? new PersistentContext()).SaveReference(obj);

    public static GameObject LoadReference(this ObjectReference reference) => (PersistentContext.Current ?? new PersistentContext()).LoadReference(reference);

    public static bool TryLoadReference(this ObjectReference reference, out GameObject result)
    {
        result = reference.LoadReference();
        return result != null;
    }

    public static T LoadReference<T>(this ObjectReference reference) => reference.TryLoadReference(out T result) ? result : default;

    public static bool TryLoadReference<T>(this ObjectReference reference, out T result)
    {
        var obj = reference.LoadReference();
        if (obj is T value)
        {
            result = value;
            return true;
        }
        result = default;
        return obj != null && obj.TryGetComponent(out result);
    }
}

/// <summary>Saves persistent objects that are not components (mission runtimes).</summary>
public static class PersistenceComponentHelper
{
    public static DataComponent Save(IPersistentBehaviour behaviour) => behaviour.Save();
}
