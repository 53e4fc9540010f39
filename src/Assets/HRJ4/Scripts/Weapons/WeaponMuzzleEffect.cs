/*
 * Plays a sound, a particle system and a UnityEvent for each weapon event it receives, up to a set
 * number of times per frame. Each play is also sent by RPC, and HandleRpc plays on the other side
 * without the frame limit.
 */
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Effect which is played every time weapon is fired. Commonly displays fire animation and sound effect.
/// </summary>
public class WeaponMuzzleEffect : WeaponEventReceiver
{
    [SerializeField]
    private AudioSource m_audio = null;

    [SerializeField]
    private ParticleSystem m_particle = null;

    [SerializeField]
    private UnityEvent m_event = null;

    [SerializeField, Tooltip("Max effect invocations in one frame")]
    private int m_maxPerFrame = 1;

    private int m_frameIndex;
    private int m_count;

    protected override void OnEvent(WeaponEventKind eventType, ref AmmoStats stats)
    {
        // The counter resets on the first event of a new frame.
        if (m_frameIndex != Time.frameCount)
        {
            m_count = 0;
            m_frameIndex = Time.frameCount;
        }

        // The post-increment compares the old count: with m_maxPerFrame 1, the first event in a
        // frame plays and sends the RPC, and later events in that frame do neither.
        if (m_count++ < m_maxPerFrame)
        {
            Play();
            CallRpc();
        }
    }

    public override void HandleRpc()
    {
        Play();
    }

    public void Play()
    {
        // Inactive audio or particle objects are skipped rather than played.
        if (m_audio != null && m_audio.isActiveAndEnabled)
        {
            m_audio.Play();
        }

        if (m_particle != null && m_particle.gameObject.activeInHierarchy)
        {
            m_particle.Play();
        }

        if (m_event != null)
        {
            m_event.Invoke();
        }
    }
}
