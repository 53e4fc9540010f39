/*
 * Plays one clip through a single-clip graph built in Awake. A looping clip gets an effectively
 * endless duration; otherwise the duration is the clip length, so the finished notification can
 * fire at the end. The component registers itself as the graph output's notification receiver and
 * turns the shared finished notification into its Finished event. Enabling plays the clip only
 * when automatic play is set, and disabling pauses it.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;

/// <summary> Plays one clip on the animator through a playable graph: play, restart, stop, time, finished event. </summary>
public class SimpleAnimation : PlayableAnimation, INotificationReceiver
{
    [NotNull, SerializeField] private AnimationClip m_clip;
    [SerializeField, Tooltip("Clip plays in a loop until stopped")] private bool m_loop;
    [SerializeField, Tooltip("Clip plays when the component is enabled")] private bool m_playAutomatically;

    private SingleAnimationGraph m_animation = new SingleAnimationGraph();

    public event Action<SimpleAnimation> Finished;

    [Display] public bool IsPlaying => m_animation.IsPlaying;
    public float ClipLength => m_clip.length;

    [DisplayPlay]
    public double Time
    {
        get => m_animation.Time;
        set => m_animation.CallbackPlayable.SetTime(value);
    }

    public float NormalizedTime
    {
        // Normalized time is time divided by clip length: 1.5 s into a 2 s clip reads 0.75, and
        // setting 0.5 seeks to 1 s.
        get => (float)(Time / ClipLength);
        set => Time = value * ClipLength;
    }

    protected override void Reset()
    {
        base.Reset();
        m_clip = m_animator.GetClip();
    }

    private void Awake()
    {
        m_animation.Create(m_animator, m_clip, m_notifications);
        if (m_loop)
            m_animation.ClipPlayable.EnableLooping();
        else
            m_animation.ClipPlayable.SetDuration(m_clip.length);
        m_animation.Output.AddNotificationReceiver(this);
    }

    private void OnDestroy() => m_animation.Destroy();

    private void OnEnable()
    {
        if (m_playAutomatically)
            m_animation.Play();
    }

    private void OnDisable() => m_animation.Pause();

    public void Play() => m_animation.Play();
    public void Restart() => m_animation.Restart();
    public void Stop() => m_animation.Stop();
    public void Evaluate() => m_animation.Graph.Evaluate();

    void INotificationReceiver.OnNotify(Playable origin, INotification notification, object context)
    {
        // The check is by reference, so only the shared finished notification instance raises
        // Finished, and any other notification is ignored.
        if (ReferenceEquals(notification, PlayableExtensions.NotificationFinished))
            Finished?.Invoke(this);
    }
}
