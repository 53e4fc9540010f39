using System;
using UnityEngine;

/// <summary>Saved reference to a scene object (by its id) or an object created at runtime (by its reference id).</summary>
[Serializable]
public struct ObjectReference
{
    public int ReferenceId;
    public GUID SceneObjectId;
    public string Name;
    /// <summary>Id of the object in saves before 1.23.234 (a dynamic object's "prefab, name"), read by their upgrades only.</summary>
    public string IdString;

    public bool IsNull => ReferenceId == 0 && SceneObjectId == default;

    /// <summary>Reference to an object saved under the reference id; the name is for diagnostics.</summary>
    public static ObjectReference Reference(int referenceId, string name) => new ObjectReference { ReferenceId = referenceId, Name = name };

    /// <summary>Reference to an object of the scene.</summary>
    public static ObjectReference SceneReference(SceneObjectIdentifier id) => new ObjectReference { SceneObjectId = id.Id, Name = id.name };
}
