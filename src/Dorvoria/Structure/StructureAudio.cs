/*
 * Plays an audio source when the watched structure animation enters a target state, seeking into
 * the clip by the reported time. It can also stop the sound when any other state arrives.
 */
using UnityEngine;

public class StructureAudio : MonoBehaviour
{
    [NotNull, SerializeField] private StructureAnimation m_structure;
    [NotNull, SerializeField] private AudioSource m_audio;
    [SerializeField] private StructureState m_targetState = StructureState.Opening;
    [SerializeField] private bool m_stopOnStateExit;

    [Display] public bool IsPlaying => m_audio.isPlaying;

    private void OnEnable()
    {
        m_structure.StateChanged += OnStateChanged;
    }

    private void OnDisable()
    {
        m_structure.StateChanged -= OnStateChanged;
    }

    private void OnStateChanged(StructureState state, double time)
    {
        if(m_targetState == state)
        {
            m_audio.Play();
            // Wraps the time into the clip length, e.g. 7.5 with a 3 s clip gives 1.5.
            time %= m_audio.clip.length;
            m_audio.time = (float)time;
        }
        else if (m_stopOnStateExit)
        {
            m_audio.Stop();
        }
    }
}
