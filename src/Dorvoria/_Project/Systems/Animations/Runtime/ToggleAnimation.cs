/*
 * Drives an open/closed animation through a ToggleAnimationGraph built in Awake from an enable and
 * a disable clip and disposed in OnDestroy. SetState snaps to a state, TransitionTo animates
 * toward it, and Toggle reverses the target state. The editor snap buttons also work before Awake
 * by building a temporary graph when none exists.
 */
using UnityEngine;

public class ToggleAnimation : PlayableAnimation
{
    [SerializeField][Tooltip("Animation clip for switching into enabled / opened state")] private AnimationClip m_enableClip;
    [SerializeField][Tooltip("Animation clip for switching into disabled / closed state")] private AnimationClip m_disableClip;

    private ToggleAnimationGraph m_animation = new();

    #region Validation

    /// <summary>
    /// Only one of the two clips is required.
    /// </summary>
    [Validate("At least one clip has to be assigned")]
    protected bool AreClipsValid => m_enableClip != null || m_disableClip != null;

    #endregion

    #region Properties

    [DisplayPlay]
    public double Time => m_animation.Playable.GetTime();
    public double Duration => m_animation.Playable.GetDuration();
    [DisplayPlay]
    public double Speed => m_animation.Playable.GetSpeed();

    [Display]
    public bool CurrentState => m_animation.IsEnabled;

    [Display]
    public bool TargetState => m_animation.TargetState;

    [Display]
    public bool IsAnimating => m_animation.IsPlaying;

    public float EnableDuration => m_animation.EnableDuration;
    public float DisableDuration => m_animation.DisableDuration;

    #endregion

    #region Lifecycle

    protected override void Reset()
    {
        base.Reset();
        // Takes the animator's clips at indices 0 and 1 as defaults for the enable and disable
        // clips.
        m_enableClip = m_animator.GetClip(0);
        m_disableClip = m_animator.GetClip(1);
    }

    private void Awake()
    {
        m_animation.Create(m_animator, m_enableClip, m_disableClip, m_notifications, name);
        // Snaps to the graph's current state so that pose is applied before any transition.
        m_animation.SetState(m_animation.IsEnabled);
    }

    private void OnDestroy()
    {
        m_animation.Dispose();
    }

    #endregion

    #region API

    public void SetState(bool isOpen)
    {
        m_animation.SetState(isOpen);
    }

    public void TransitionTo(bool isOpen)
    {
        m_animation.TransitionTo(isOpen);
    }

    public void Evaluate()
    {
        m_animation.Graph.Evaluate();
    }

    #endregion

    #region Actions

    [Button]
    public void Toggle()
    {
        // Flips the target rather than the current state, so a second toggle during a transition
        // turns it back.
        TransitionTo(!m_animation.TargetState);
    }

    [Button(runtimeOnly: false)]
    protected void Editor_SnapOn()
    {
        SetEditorState(true);
    }

    [Button(runtimeOnly: false)]
    protected void Editor_SnapOff()
    {
        SetEditorState(false);
    }

    private void SetEditorState(bool enabled)
    {
        // Without a graph, one is created just to apply the state and disposed straight after.
        if (!m_animation.IsInitialized)
        {
            m_animation.Create(m_animator, m_enableClip, m_disableClip, m_notifications, name);
            m_animation.SetState(enabled);
            m_animation.Dispose();
            return;
        }

        SetState(enabled);
    }

    #endregion
}
