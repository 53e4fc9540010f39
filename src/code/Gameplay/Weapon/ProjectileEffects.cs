/*
 * Switches a projectile's visuals together. Enabling shows the bullet object, plays the particle
 * system and starts trail emission; disabling hides the bullet, stops particle emission and the
 * trail, and notes the time. Projectile turns this component on and off through UpdateVisual. It
 * uses IsPlaying to hold a dead projectile until its particles die out and its trail has had time
 * to fade.
 */
using UnityEngine;

/// <summary>
/// This simple compound component controls particle system, trail and sound (or any other behaviours) to match playing time.
/// Could be extended with more stuff.
/// </summary>
public class ProjectileEffects : MonoBehaviour
{
    [SerializeField] private GameObject m_bullet;
    [SerializeField] private ParticleSystem m_particle;
    [SerializeField] private bool m_particleIncludeChildren;
    [SerializeField] private TrailRenderer m_trail;
    private float m_stopTime;

    /// <summary>
    /// GetComponentsInChildren includes the system itself, so more than one result means child
    /// systems exist.
    /// </summary>
    [Validate("ParticleIncludeChildren should be true when ParticleSystem has children and false when it has no children")]
    protected bool IsIncludeChildrenValid =>
        m_particle == null ||
        m_particle.gameObject.GetComponentsInChildren<ParticleSystem>().Length > 1 == m_particleIncludeChildren;

    [Display(33)] public bool IsPlaying => m_particle != null && m_particle.IsAlive(m_particleIncludeChildren) ||
                                           m_trail != null && Time.time - m_stopTime < m_trail.time * 1.2f;

    [Display(40)] public int TrailPositionCount => m_trail == null ? -1 : m_trail.positionCount;

    [Display(46)] public bool TrailEmitting => m_trail != null && m_trail.emitting;

    private void OnEnable()
    {
        if (m_bullet != null)
        {
            m_bullet.SetActive(true);
        }
        if (m_particle != null && m_particle.gameObject.activeInHierarchy)
        {
            m_particle.Play(m_particleIncludeChildren);
        }
        if (m_trail != null)
        {
            m_trail.emitting = true;
        }
    }

    private void OnDisable()
    {
        m_stopTime = Time.time;
        if (m_bullet != null)
        {
            m_bullet.SetActive(false);
        }
        if (m_particle != null && m_particle.gameObject.activeInHierarchy)
        {
            // StopEmitting lets particles already emitted live out their lifetime, which IsPlaying
            // waits for.
            m_particle.Stop(m_particleIncludeChildren, ParticleSystemStopBehavior.StopEmitting);
        }
        if (m_trail != null)
        {
            m_trail.emitting = false;
        }
    }
}
