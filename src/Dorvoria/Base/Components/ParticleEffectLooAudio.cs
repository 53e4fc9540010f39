/*
 * Plays a random audio clip each time the particle system starts a new cycle. A restart is
 * detected in LateUpdate when the system's time falls below the time seen on the previous emitting
 * frame. The validators require that neither the player nor its AudioSource plays on awake or
 * loops by itself, so that this detection is the only thing that starts the sound.
 */
using UnityEngine;

public class ParticleEffectLoopAudio : MonoBehaviour
{
    [NotNull, SerializeField] private ParticleSystem m_system;
    [NotNull, SerializeField] private AudioPlayRandom m_playRandom;

    /// <summary>
    /// Starting at float.MaxValue makes the first emitting frame count as a restart, so sound plays
    /// as soon as emission begins. OnEnable resets it for the same reason.
    /// </summary>
    private float m_lastTime = float.MaxValue;

    [Validate("AudioPlayRandom.PlayOnAwake should be turned off")]
    private bool ValidatePlayRandomNotOnAwake =>
        m_playRandom == null || !m_playRandom.PlayOnAwake;

    [Validate("AudioSource.PlayOnAwake should be turned off")]
    private bool ValidateSourceNotOnAwake =>
        m_playRandom == null || m_playRandom.AudioSource == null || !m_playRandom.AudioSource.playOnAwake;

    [Validate("AudioSource.loop should be turned off")]
    private bool ValidateSourceNotLooping =>
        m_playRandom == null || m_playRandom.AudioSource == null || !m_playRandom.AudioSource.loop;

    private void Reset()
    {
        TryGetComponent(out m_system);
        TryGetComponent(out m_playRandom);
    }

    private void OnEnable()
    {
        m_lastTime = float.MaxValue;
    }

    private void LateUpdate()
    {
        if (m_system.isEmitting)
        {
            if (m_system.main.simulationSpeed > 0)
            {
                if (m_system.time < m_lastTime)
                    m_playRandom.Play();
                m_lastTime = m_system.time;
            }
        }
    }
}
