using UnityEngine;

/// <summary>Saved object created at runtime (see <see cref="PersistentDynamicObject"/>): created again from its prefab where it was.</summary>
public class DataDynamicGameObject : DataInstantiatedPrefab
{
    public Vector3 Position;
    public Quaternion Rotation = Quaternion.identity;

    public override bool ShouldSave => true;
}
