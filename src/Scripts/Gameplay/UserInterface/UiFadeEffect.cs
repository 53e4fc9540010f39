/*
 * Drives the alpha of a CanvasGroup and a list of graphics through fade-in, hold and fade-out
 * phases, timed by m_time advancing each Update. Restart, which OnEnable also runs, resets the
 * timeline. The component disables itself once the whole duration has passed, and TutorialScreen
 * reads that as the signal that the fade is finished.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class UiFadeEffect : MonoBehaviour
{
    [SerializeField] private float m_maxAlpha = 1f;
    [SerializeField] private float m_fadeInDuration;
    [SerializeField] private float m_stayDuration = 0.2f;
    [SerializeField, FormerlySerializedAs("m_fadeDuration")] private float m_fadeOutDuration = 0.4f;
    [SerializeField] private CanvasGroup m_group;
    [SerializeField, Tooltip("Whether to use time that isn't affected by pause or scaling. Useful for UI stuff.")]
    private bool m_useUnscaledTime;

    [NotNull, SerializeField] private MaskableGraphic[] m_graphics = EmptyArray<MaskableGraphic>.Value;

    private float m_alpha;
    float m_time;

    protected bool Validate => Application.isPlaying || !enabled;

    public float TotalDuration
    {
        get { return m_fadeInDuration + m_stayDuration + m_fadeOutDuration; }
        // Only the hold phase changes, clamped at zero. For example, fade-in 0, fade-out 0.4 and a
        // total of 10 give a hold of 9.6. A total shorter than the two fades yields a longer
        // effect than requested.
        set { m_stayDuration = Math.Max(0f, value - m_fadeInDuration - m_fadeOutDuration); }
    }

    public float FadeOutStart => m_fadeInDuration + m_stayDuration;

    private void Awake()
    {
        // Starts fully transparent so nothing shows before the first Update.
        SetAlpha(0f);
    }

    private void OnEnable()
    {
        Restart();
    }

    private void Update()
    {
        if(m_time < m_fadeInDuration)
        {
            // With zero fade-in this branch is skipped even on the first frame, because 0 < 0 is
            // false, so the effect opens at full alpha.
            m_alpha = Mathf.Min(m_time / m_fadeInDuration, 1f);
        }
        else if(m_time < FadeOutStart)
        {
            m_alpha = 1f;
        }
        else
        {
            // For example, with a fade-out of 0.4, being 0.1 past FadeOutStart gives alpha 0.75.
            // The clamp holds alpha at 0 afterwards, so the frame that disables the component
            // writes 0.
            m_alpha = Mathf.Max(1f - (m_time - FadeOutStart) / m_fadeOutDuration, 0f);

            if(m_time > TotalDuration)
                enabled = false;
        }

        SetAlpha(m_alpha);
        // Time advances after the alpha is applied, so each frame shows the value for the time
        // before its own delta.
        m_time += m_useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
    }

    public void Restart()
    {
        m_time = 0f;
        m_alpha = 0f;
        enabled = true;
    }

    private void SetAlpha(float alpha)
    {
        if(m_group != null)
            m_group.alpha = alpha * m_maxAlpha;

        foreach(var graphic in m_graphics)
        {
            var color = graphic.color;
            color.a = alpha * m_maxAlpha;
            graphic.color = color;
        }
    }
}
