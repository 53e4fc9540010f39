using System;
using UnityEngine;

/// <summary>Component type chosen in the inspector, kept by its full name.</summary>
[Serializable]
public struct ComponentType
{
    public string FullName;

    /// <summary>Finds the component type among the loaded assemblies.</summary>
    public bool TryGetType(out Type type)
    {
        foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
        {
            type = string.IsNullOrEmpty(FullName) ? null : assembly.GetType(FullName);
            if (type != null && typeof(Component).IsAssignableFrom(type))
                return true;
        }
        type = null;
        return false;
    }
}
