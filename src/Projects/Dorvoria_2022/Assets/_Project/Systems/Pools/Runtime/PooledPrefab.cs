using System.Collections.Generic;
using UnityEngine;

/// <summary>Prefab whose instances come from a pool: stopping an instance deactivates it and returns it for reuse.</summary>
public class PooledPrefab : MonoBehaviour
{
    private PrefabPool m_pool;

    public PrefabPool Pool => Pool<PooledPrefab>.GetPool(this, ref m_pool);

    public PooledPrefab Instantiate(Transform parent, Vector3 position, Quaternion rotation)
    {
        return Pool.Instantiate(parent, position, rotation);
    }

    /// <summary>Instance under the pool object, returned as its game object.</summary>
    public GameObject Instantiate(Vector3 position, Quaternion rotation)
    {
        return Pool.Instantiate(Pool.transform, position, rotation).gameObject;
    }

    /// <summary>Ends the use of this instance.</summary>
    public void Stop()
    {
        OnStop();
    }

    protected virtual void OnStop()
    {
        if (m_pool != null)
            m_pool.Return(this);
        else
            gameObject.SetActive(false);
    }

    internal static PooledPrefab CreateNewInstance(PrefabPool pool, Transform parent, Vector3 position, Quaternion rotation)
    {
        var instance = Instantiate(pool.Prefab, position, rotation, parent);
        instance.m_pool = pool;
        return instance;
    }
}

/// <summary>Pool of a <see cref="PooledPrefab"/>: reuses stopped instances before creating new ones.</summary>
public class PrefabPool : Pool<PooledPrefab>
{
    private PooledPrefab m_prefab;
    private readonly Stack<PooledPrefab> m_free = new Stack<PooledPrefab>();

    public PooledPrefab Prefab => m_prefab;

    public override void Initialize(PooledPrefab prefab)
    {
        m_prefab = prefab;
    }

    public PooledPrefab Instantiate(Transform parent, Vector3 position, Quaternion rotation)
    {
        while (m_free.Count > 0)
        {
            var instance = m_free.Pop();
            if (instance == null)
                continue;
            instance.transform.SetParent(parent);
            instance.transform.SetPositionAndRotation(position, rotation);
            instance.gameObject.SetActive(true);
            return instance;
        }
        return PooledPrefab.CreateNewInstance(this, parent, position, rotation);
    }

    internal void Return(PooledPrefab instance)
    {
        instance.gameObject.SetActive(false);
        instance.transform.SetParent(transform);
        m_free.Push(instance);
    }
}
