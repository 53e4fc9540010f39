/*
 * Base class for the live state of a mission, holding its definition and area; subclasses
 * implement Start and Stop. Save and Load handle a runtime only if it implements
 * IPersistentBehaviour: otherwise Save returns null and Load does nothing. An exception thrown
 * while loading is logged instead of propagated.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class CogMissionRuntime
{
    public readonly CogMissionDefinition Definition;
    public readonly CogMissionArea Area;

    public abstract void Start();
    public abstract void Stop();
    /// <summary>
    /// The debug view shows at least the runtime's type name; subclasses may add more entries.
    /// </summary>
    public virtual IDictionary<string, object> DebugDisplay => new Dictionary<string, object> { { "Type", GetType().Name } };

    public CogMissionRuntime(CogMissionDefinition definition, CogMissionArea area)
    {
        Definition = definition;
        Area = area;
    }

    public static DataComponent Save(CogMissionRuntime runtime)
    {
        var behaviour = runtime as IPersistentBehaviour;
        if (behaviour == null)
            return null;
        return PersistenceComponentHelper.Save(behaviour);
    }

    public static void Load(CogMissionRuntime runtime, DataComponent runtimeData)
    {
        var behaviour = runtime as IPersistentBehaviour;
        if (behaviour != null && runtimeData != null)
        {
            try
            {
                PersistentContext.Current.LoadCustom(behaviour, runtimeData);
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
