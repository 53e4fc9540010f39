using UnityEngine;

/// <summary>
/// Plays audio on target hit.
/// </summary>
public class TargetHitAudio : MonoBehaviour
{
    [NotNull]
    [SerializeField]
    private AudioSource m_source;

    [SerializeField]
    private bool m_playAsOneShot;

    [SerializeField]
    private float m_oneShotCooldownSeconds = 0.1f;
    
    [SerializeField]
    private UiHitDefinition m_defaultCategory;
    
    private double m_lastPlay;
    
    public void Play(TargetHitEvent data)
    {
        UiHitDefinition category = data.HitEffect != null ? data.HitEffect : m_defaultCategory;
        if (category != null && category.HitConfirmation.Length > 0)
        {
            if (m_playAsOneShot)
            {
                if (Time.timeAsDouble - m_lastPlay > m_oneShotCooldownSeconds)
                {
                    m_source.PlayOneShot(category.HitConfirmation.RandomItem());
                    m_lastPlay = Time.timeAsDouble;
                }
            }
            else if (!m_source.isPlaying)
            {
                m_source.clip = category.HitConfirmation.RandomItem();
                m_source.Play();
            }
        }
    }
}
