/*
 * Abstract base for components that animate an Animator through a PlayableGraph instead of an
 * animator controller. It keeps the Animator and an optional PlayableNotifications hub, fills both
 * from the same GameObject in the editor, and exposes two Validate-tagged checks for
 * misconfiguration.
 */
using UnityEngine;

public abstract class PlayableAnimation : MonoBehaviour
{
    protected const int GroupOrder = 1000;
    protected const int ButtonOrder = 1500;

    [NotNull, SerializeField]               protected Animator m_animator;
    [SerializeField]                   protected PlayableNotifications m_notifications;

    public Animator Animator => m_animator;
    public PlayableNotifications Notifications => m_notifications;

    /// <summary>
    /// Unity calls this when the component is added or reset in the editor; each TryGetComponent
    /// leaves its field null when the GameObject lacks that component.
    /// </summary>
    protected virtual void Reset()
    {
        TryGetComponent(out m_animator);
        TryGetComponent(out m_notifications);
    }

    protected virtual AnimationClip[] GetEditorClips() => AnimatorEditorUtility.FindClips(this);

    [Validate("Animator controller should be null, animation is driven by PlayableGraph")]
    protected bool IsAnimatorValid => m_animator == null || m_animator.runtimeAnimatorController == null;

    [Validate("There is PlayableNotifications component, but Notifications are not assigned")]
    protected bool IsNotificationComponentValid => m_notifications != null || !gameObject.TryGetComponent<PlayableNotifications>(out var _);
}
