/*
 * Plays one press clip through a SingleAnimationGraph that Awake builds and OnDestroy tears down;
 * Press starts playback, and the graph stops and rewinds itself when the clip finishes.
 */
using UnityEngine;

public class PressAnimation : PlayableAnimation
{
    [NotNull][SerializeField] private AnimationClip m_pressClip;

    private SingleAnimationGraph m_animation = new();

    #region Properties

    [Display]
    public bool IsAnimating => m_animation.IsPlaying;

    #endregion

    #region Lifecycle

    protected override void Reset()
    {
        base.Reset();
        m_pressClip = m_animator.GetClip();
    }

    private void Awake()
    {
        m_animation.Create(m_animator, m_pressClip, m_notifications);
        // Gives the clip playable a finite duration of one clip length, so playback has an end to
        // reach.
        m_animation.ClipPlayable.SetDuration(m_pressClip.length);
    }

    private void OnDestroy()
    {
        m_animation.Destroy();
    }

    #endregion

    #region Actions

    [Button(runtimeOnly: false)]
    public void Press()
    {
        m_animation.Play();
    }

    #endregion
}
