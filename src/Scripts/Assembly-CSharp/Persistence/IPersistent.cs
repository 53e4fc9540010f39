using System.Collections.Generic;
using UnityEngine;

/// <summary>Component that takes part in saving and loading (see <see cref="PersistentContext"/>).</summary>
public interface IPersistent { }

/// <summary>Component whose state is saved in a data component (<see cref="IPersistentBehaviourBase{T}"/> says which).</summary>
public interface IPersistentBehaviour : IPersistent { }

/// <summary>Writes the component's state into its data component.</summary>
public interface IPersistentBehaviourBase<T> : IPersistentBehaviour where T : DataComponent
{
    void Save(T data);
}

/// <summary>Reads the saved state back while the objects are being loaded.</summary>
public interface IPersistentBehaviour<T> : IPersistentBehaviourBase<T> where T : DataComponent
{
    void Load(T data);
}

/// <summary>Reads the saved state back once every object is loaded, so that saved references resolve.</summary>
public interface IPersistentBehaviourLateLoad<T> : IPersistentBehaviourBase<T> where T : DataComponent
{
    void LateLoad(T data);
}

/// <summary>Called on a loaded object once all loads and late loads are done.</summary>
public interface IPersistentBehaviourPostLoad : IPersistent
{
    void PostLoad();
}

/// <summary>Lets a component skip saving its state.</summary>
public interface IPersistentSaveCondition
{
    bool ShouldSave();
}

/// <summary>Names the child objects a component saves itself; their components are left out of the parent's data.</summary>
public interface IPersistentHierarchy
{
    void GetChildren(HashSet<GameObject> results);
}

/// <summary>Object saved as its own root (a scene object or a dynamic object), never as part of its parent.</summary>
public interface IPersistentRoot : IPersistent { }

/// <summary>Saves and loads a whole data set through a <see cref="PersistentContext"/>.</summary>
public interface IPersistentSaver<T> where T : Data
{
    void Save(ref T data);
    void Load(T data);
    void LateLoad(T data);
}
