/*
 * Spawns one pooled effect from its prefab each time the component is enabled and stops that
 * effect when disabled.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class PooledEffectPlayer : MonoBehaviour
{
    [NotNull][SerializeField] private PooledEffect m_prefab;
    [SerializeField][Tooltip("Effect will be spawned as child of Spawn Transform")] private bool m_spawnAsChild = true;
    [NotNull][SerializeField][FormerlySerializedAs("m_spawnParent")] private Transform m_spawnTransform;
    private PooledEffect m_instance;

    #region MonoBehaviour

    private void OnEnable()
    {
        // With m_spawnAsChild off the effect gets no parent, so it starts at the spawn transform's
        // pose but does not follow it.
        m_instance = m_prefab.Instantiate(m_spawnAsChild ? m_spawnTransform : null, m_spawnTransform.position, m_spawnTransform.rotation);
    }

    private void OnDisable()
    {
        if (m_instance != null)
        {
            m_instance.Stop();
            m_instance = null;
        }
    }

    #endregion
}
