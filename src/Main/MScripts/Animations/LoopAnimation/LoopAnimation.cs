/*
 * Loops one animation clip on the Animator through a SingleAnimationGraph, which Awake builds and
 * OnDestroy destroys. Enabling turns looping on and plays. Disabling turns looping off using the
 * clip length cached in Awake. Press calls Play again.
 */
using UnityEngine;

public class LoopAnimation : PlayableAnimation
{
    [NotNull, SerializeField]           private AnimationClip   m_clip;
    private                                    float            m_clipLength;

    private SingleAnimationGraph m_animation = new SingleAnimationGraph();
        
    [Display] public bool IsAnimating => m_animation.IsPlaying;

    protected override void Reset()
    {
        base.Reset();
        m_clip = m_animator.GetClip();
    }
        
    private void Awake()
    {
        m_clipLength = m_clip.length;
        m_animation.Create(m_animator, m_clip, m_notifications);
    }
        
    private void OnDestroy() => m_animation.Destroy();

    private void OnEnable()
    {
        m_animation.ClipPlayable.EnableLooping();
        m_animation.Play();
    }
        
    private void OnDisable()
    {
        m_animation.ClipPlayable.DisableLooping(m_clipLength);
    }

    [Button] public void Press()
    {
        m_animation.Play();
    }
}
