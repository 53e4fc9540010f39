using UnityEngine;
using UnityEngine.Networking;

/// <summary>Object created at runtime from an exposed prefab: saved with the game where it is, and created again from the prefab on load.</summary>
[DisallowMultipleComponent]
public class PersistentDynamicObject : MonoBehaviour, IPersistentRoot
{
    /// <summary>Null when the object is no instance of an exposed prefab.</summary>
    public static DataDynamicGameObject Save(PersistentDynamicObject obj)
    {
        if (!obj.TryGetComponent(out ExposedPrefab prefab))
        {
            Debug.LogWarning($"Dynamic object {obj.name} not saved, it is no instance of an {nameof(ExposedPrefab)}", obj);
            return null;
        }

        DataDynamicGameObject data = null;
        obj.gameObject.Save(ref data);
        data.ObjectId = prefab.AssetId.ToString();
        data.Position = obj.transform.position;
        data.Rotation = obj.transform.rotation;
        return data;
    }

    /// <summary>Creates the object again (spawned on the clients when this is the server); null when its prefab is not found.</summary>
    public static GameObject Load(DataDynamicGameObject data)
    {
        var prefab = data.GetPrefab();
        if (prefab == null)
        {
            Debug.LogWarning($"Saved dynamic object not loaded, prefab not found: {data.ObjectId}");
            return null;
        }

        var obj = Instantiate(prefab.gameObject, data.Position, data.Rotation);
        obj.Load(data);
        if (!data.IsEnabled)
            obj.SetActive(false);
        if (NetworkServer.active && obj.TryGetComponent(out NetworkIdentity identity))
            NetworkServer.Spawn(identity);
        return obj;
    }
}
