/*
 * A coroutine started on enable and stopped on disable emits a burst of random size and invokes
 * m_event every m_interval seconds. It ends once the particle system is no longer both playing and
 * emitting.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Forces particle system to emit bursts instead.
/// </summary>
public class ParticleSystemBursts : MonoBehaviour
{
    [NotNull, SerializeField]
    private ParticleSystem m_particle;

    [SerializeField]
    private int m_minEmitCount = 5;

    [SerializeField]
    private int m_maxEmitCount = 10;

    [SerializeField]
    private float m_interval = 5f;

    [SerializeField]
    private UnityEvent m_event;

    private void OnEnable()
    {
        StartCoroutine(PlayCoroutine());
    }

    private void OnDisable()
    {
        StopAllCoroutines();
    }

    private IEnumerator PlayCoroutine()
    {
        // The wait is built once, so a change to m_interval takes effect only on the next enable.
        var wait = new WaitForSeconds(m_interval);

        while (m_particle.isPlaying && m_particle.isEmitting)
        {
            // The integer Range excludes its maximum, so with the defaults 5 and 10 each burst
            // emits 5 to 9 particles.
            m_particle.Emit(Random.Range(m_minEmitCount, m_maxEmitCount));
            m_event.Invoke();
            yield return wait;
        }
    }
}
