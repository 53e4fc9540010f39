using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A vehicle built of module grids: drillships (<see cref="TrainWagons"/>), submarines and cave cranes.
/// Holds the module systems its modules register in (<see cref="DrillshipExtensions.RegisterSystem{T}"/>).
/// </summary>
public abstract class Drillship : TrackingBehaviour<Drillship>
{
    private readonly Dictionary<Type, object> m_systems = new Dictionary<Type, object>();

    /// <summary>True when the drillship cannot be damaged and destroyed.</summary>
    public virtual bool Indestructible => false;

    /// <summary>True when the drillship is out of danger (e.g. of an eruption's blast wave).</summary>
    public abstract bool IsSafe { get; }

    public abstract int GridCount { get; }

    public GridIterator Grids => new GridIterator(this);

    public abstract GridContainer GetGrid(int index);

    /// <summary>The modules of type <typeparamref name="T"/> registered in this drillship.</summary>
    public DrillshipSystem<T> GetSystem<T>() where T : MonoBehaviour, IDrillshipSystem
    {
        if (!m_systems.TryGetValue(typeof(T), out var storage))
        {
            storage = new DrillshipSystemStorage<T>(4, 4);
            m_systems.Add(typeof(T), storage);
        }
        return (DrillshipSystemStorage<T>)storage;
    }
}
