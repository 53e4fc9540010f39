/*
 * Makes an effect prefab spawn through its EffectPool: each Instantiate overload forwards to the
 * pool, and CreateNewInstance is how the pool clones the prefab. The prefab's own fields set the
 * pool's size limit and timeout, and m_spawnTime, written by the pool, drives the timeout.
 * Enabling and disabling the component toggles the listed behaviours.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class PooledEffect : MonoBehaviour, IPooledPreload
{
    [SerializeField][Tooltip("Max pool size")] private int m_maxPoolSize = 30;
    [SerializeField][Tooltip("Timeout after which is the prefab deactivated and automatically returned to pool")] private float m_timeout = 5;
    [NotNull][SerializeField][Tooltip("Components enabled after spawn and disabled on stop")] private Behaviour[] m_components = EmptyArray<Behaviour>.Value;

    private EffectPool m_pool;
    /// <summary>
    /// Set by EffectPool at each spawn and compared with Time.time plus the timeout.
    /// </summary>
    internal float m_spawnTime;

    #region Properties

    public int MaxPoolSize => m_maxPoolSize;
    public float Timeout => m_timeout;

    [DisplayPlay]
    protected float PoolUsage => (float)Pool.AliveCount / Pool.PoolSize;

    public EffectPool Pool => Pool<PooledEffect>.GetPool(this, ref m_pool);

    #endregion

    #region Lifecycle

    private void OnEnable()
    {
        foreach (var component in m_components)
        {
            component.enabled = true;
        }
    }

    private void OnDisable()
    {
        foreach (var component in m_components)
        {
            component.enabled = false;
        }
    }

    #endregion

    #region Methods

    public void Stop()
    {
        // Disables only this component, turning off m_components; the object stays active until
        // the pool times it out or reuses it.
        enabled = false;
    }

    #endregion

    #region IPooledPreload

    void IPooledPreload.Preload()
    {
        // Fills the pool up to the prefab's maximum size.
        Pool.Preload(m_maxPoolSize);
    }

    #endregion

    #region Spawn

    public PooledEffect Instantiate(Transform parent, Vector3 position, Quaternion rotation)
    {
        return Pool.Instantiate(parent, position, rotation);
    }

    public PooledEffect Instantiate(Vector3 position, Quaternion rotation)
    {
        return Pool.Instantiate(m_pool.transform, position, rotation);
    }

    public void Instantiate(Transform target)
    {
        Instantiate(target.position, target.rotation);
    }

    public void InstantiateAtRoot(Transform target)
    {
        // Parents the effect to the top of the target's hierarchy, placed at the target's pose.
        Instantiate(target.root, target.position, target.rotation);
    }

    public void InstantiateChild(Transform parent)
    {
        Instantiate(parent, parent.position, parent.rotation);
    }

    #endregion

    #region Helpers

    public static PooledEffect CreateNewInstance(EffectPool pool, Transform parent, Vector3 position, Quaternion rotation)
    {
        PooledEffect instance;
        if (parent != null)
        {
            instance = Instantiate(pool.Prefab, position, rotation, parent);
        }
        else
        {
            instance = Instantiate(pool.Prefab, position, rotation);
        }

        // Records the owning pool on the clone itself.
        instance.m_pool = pool;
        return instance;
    }

    #endregion
}
