/*
 * Holds one pool per template component in a dictionary keyed by the template, behind a scene-wide
 * Instance that is found or created on first use. Pools either register themselves through
 * Initialize or are created on demand as child objects by GetPool.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

public class PoolContainer : MonoBehaviour
{
    #region Data

    private static PoolContainer m_instance;

    private Dictionary<MonoBehaviour, Pool> m_pools = new Dictionary<MonoBehaviour, Pool>(16);

    #endregion

    #region Instance

    public static PoolContainer Instance
    {
        get
        {
            // Unity's null check also treats a destroyed container as missing, so a new one is
            // looked up or created.
            if (m_instance == null)
            {
                m_instance = Object.FindFirstObjectByType<PoolContainer>();

                if (m_instance == null)
                {
                    m_instance = new GameObject("PrefabPoolContainer", typeof(PoolContainer)).GetComponent<PoolContainer>();
                }
            }

            return m_instance;
        }
    }

    #endregion

    #region Properties

    [Display]
    public DictionaryReader<MonoBehaviour, Pool> Pools => m_pools;

    #endregion

    #region Lifecycle

    private void Awake()
    {
        if (m_instance == null)
        {
            m_instance = this;
        }
    }

    private void OnDestroy()
    {
        if (m_instance == this)
        {
            m_instance = null;
        }
    }

    #endregion

    #region Pooling

    public bool Initialize<TTemplate>(Pool<TTemplate> pool, TTemplate template) where TTemplate : MonoBehaviour
    {
        // A null or already registered template is rejected without touching the pool.
        if (template != null && !m_pools.ContainsKey(template))
        {
            pool.Initialize(template);
            m_pools.Add(template, pool);
            return true;
        }

        return false;
    }

    public TPool GetPool<TPool, TTemplate>(TTemplate template) where TPool : Pool<TTemplate> where TTemplate : MonoBehaviour
    {
        if (m_pools.TryGetValue(template, out var pool))
        {
            // Throws InvalidCastException if the template was registered with a pool of another
            // type.
            return (TPool)pool;
        }

        var containerName = "Pool_" + template.name;

        // The new component's Awake runs inside this constructor, before Initialize below gives it
        // its template.
        var poolContainer = new GameObject(containerName, typeof(TPool)).GetComponent<TPool>();
        poolContainer.transform.SetParent(transform);
        poolContainer.Initialize(template);
        m_pools.Add(template, poolContainer);

        return poolContainer;
    }

    #endregion
}
