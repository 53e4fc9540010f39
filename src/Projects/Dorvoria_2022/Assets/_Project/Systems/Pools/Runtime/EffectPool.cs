/*
 * Keeps a bounded ring of instances of one effect prefab, registered with PoolContainer under that
 * prefab. Live effects are the newest m_aliveCount entries of m_instances; Instantiate reuses the
 * oldest entry, grows the ring up to the prefab's MaxPoolSize, and takes the oldest live effect
 * when all are live. Update retires live effects once their timeout passes.
 */
using System;
using UnityEngine;
using UnityEngine.Assertions;

public class EffectPool : Pool<PooledEffect>
{
    #region Data

    [NotNull][SerializeField] private PooledEffect m_prefab;
    [SerializeField] private int m_preloadCount;

    private int m_maxSize;
    private float m_timeout;

    private ArrayQueue<PooledEffect> m_instances;
    private int m_aliveCount;

    #endregion

    #region Properties

    public PooledEffect Prefab => m_prefab;

    [Display]
    public int AliveCount => m_aliveCount;

    [Display]
    public int PoolSize => m_instances.Count;

    #endregion

    #region Lifecycle

    private void Awake()
    {
        if (PoolContainer.Instance.Initialize(this, m_prefab))
        {
            // Preloads only when this pool was registered, so a pool whose prefab is unset or
            // already pooled creates nothing.
            Preload(m_preloadCount);
        }
    }

    private void Update()
    {
        ProcessTimeout();
    }

    #endregion

    #region Pooling

    private void ProcessTimeout()
    {
        while (m_aliveCount > 0)
        {
            // Oldest live entry: with Capacity 4, TailIndex 1 and two alive, the slot is (1 - 2 +
            // 4) % 4 = 3.
            ref PooledEffect element = ref m_instances.Elements[(m_instances.TailIndex - m_aliveCount + m_instances.Capacity) % m_instances.Capacity];

            if (element == null)
            {
                // A destroyed instance is replaced by a fresh inactive one, which the next pass of
                // the loop checks again.
                element = PooledEffect.CreateNewInstance(this, transform, transform.position, transform.rotation);
                element.gameObject.SetActive(false);
            }
            else if (Time.time > element.m_spawnTime + m_timeout)
            {
                element.gameObject.SetActive(false);
                element.transform.SetParent(transform);
                m_aliveCount--;
            }
            else
            {
                break;
            }
        }
    }

    public override void Initialize(PooledEffect prefab)
    {
        m_maxSize = Math.Max(prefab.MaxPoolSize, 1);
        // A zero or negative timeout means effects never expire, and Update is switched off.
        m_timeout = prefab.Timeout > 0 ? prefab.Timeout : float.MaxValue;
        m_prefab = prefab;
        enabled = prefab.Timeout > 0;

        m_instances = new ArrayQueue<PooledEffect>(m_maxSize);
    }

    [Button]
    public void Clear()
    {
        foreach (var element in m_instances.Elements)
        {
            if (element != null)
            {
                Destroy(element.gameObject);
            }
        }

        m_instances.Clear();
        m_aliveCount = 0;
    }

    public void Preload(int count)
    {
        while (PoolSize < count)
        {
            var instance = PooledEffect.CreateNewInstance(this, transform, transform.position, transform.rotation);
            instance.gameObject.SetActive(false);
            m_instances.Enqueue(instance);
        }
    }

    public PooledEffect Instantiate(Transform parent, Vector3 position, Quaternion rotation)
    {
        // True when every pooled instance is live, including when the pool is empty.
        var isMaxAlive = m_aliveCount == m_instances.Count;

        PooledEffect effect;
        if (isMaxAlive && m_instances.Count < m_maxSize)
        {
            // allocate new instance
            effect = PooledEffect.CreateNewInstance(this, parent, position, rotation);
            m_instances.Enqueue(effect);
        }
        else
        {
            // dequeue element
            if (isMaxAlive)
            {
                // Reuses the oldest live effect; the count drops here because the increment below
                // adds it back, e.g. 30 of 30 stays 30.
                m_aliveCount--;
            }

            effect = m_instances.Dequeue();

            if (effect == null)
            {
                // allocate new instance
                effect = PooledEffect.CreateNewInstance(this, parent, position, rotation);
            }
            else
            {
                // activate instance
                effect.gameObject.SetActive(false);
                effect.transform.SetParent(parent);
                effect.transform.SetPositionAndRotation(position, rotation);
            }

            effect.transform.localScale = m_prefab.transform.localScale;
            m_instances.Enqueue(effect);
        }

        m_aliveCount++;
        effect.m_spawnTime = Time.time;
        effect.enabled = true;
        effect.gameObject.SetActive(true);

        return effect;
    }

    #endregion
}
