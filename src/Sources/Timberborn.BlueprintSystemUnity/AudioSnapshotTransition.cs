/*
 * Each time the component is enabled, the audio mixer blends to the assigned snapshot over
 * m_transitionLength seconds, and the switch is logged when the DebugAudio developer setting is
 * on.
 */
using UnityEngine;
using UnityEngine.Audio;

public class AudioSnapshotTransition : MonoBehaviour
{
    [NotNull]
    [SerializeField]
    private AudioMixerSnapshot m_targetSnapshot;

    [SerializeField]
    private float m_transitionLength = 3f;

    private void OnEnable()
    {
        m_targetSnapshot.TransitionTo(m_transitionLength);
        if (DevSettings.Instance.DebugAudio)
        {
            Debug.Log($"AudioSnapshotTransition '{base.name}' snapshot transition to: {m_targetSnapshot.name}, {m_transitionLength}s", base.gameObject);
        }
    }
}
