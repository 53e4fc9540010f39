/*
 * Drives an Animator between enabled and disabled poses with a PlayableGraph. With two clips it
 * blends them in a two-input mixer; with one clip it plays that clip forward or backward. Create
 * builds a stopped graph and registers this object as the receiver on its output. TransitionTo
 * starts, reverses or settles a change and pushes Opening/Closing or Opened/Closed notifications.
 * SetState jumps straight to the end pose. OnNotify records the reached state and stops the graph
 * once it matches the target.
 */
using System;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Playables;

public class ToggleAnimationGraph : IDisposable, INotificationReceiver
{
    #region Definitions

    // playable outputs for blending of open / close mixer playable
    private const int MixerClose = 0;
    private const int MixerOpen = 1;

    #endregion

    #region Fields

    /// <summary>
    /// m_isEnabled is the state actually reached, while m_targetState is the one requested; they
    /// differ while a transition plays.
    /// </summary>
    private bool m_isEnabled;
    private bool m_targetState;

    private PlayableNotifications m_notifications;
    private PlayableGraph m_graph;
    private Playable m_result;
    private PlayableOutput m_output;

    // blending animations speed
    private float m_singleEnableSpeed;
    // durations of enable/disable animations
    private float m_enableDuration;
    private float m_disableDuration;

    #endregion

    #region Properties

    public bool IsEnabled => m_isEnabled;
    public bool TargetState => m_targetState;
    /// <summary>
    /// Validity is checked first, so a graph that was never created or has been destroyed reports
    /// false.
    /// </summary>
    public bool IsPlaying => m_graph.IsValid() && m_graph.IsPlaying();
    public bool IsInitialized => m_graph.IsValid();
    public PlayableGraph Graph => m_graph;
    public PlayableOutput Output => m_output;
    public Playable Playable => m_result;
    public float EnableDuration => m_enableDuration;
    public float DisableDuration => m_disableDuration;

    public static Notification Enabled => Notifications.Opened;
    public static Notification Disabled => Notifications.Closed;
    public static Notification Enabling => Notifications.Opening;
    public static Notification Disabling => Notifications.Closing;

    #endregion

    #region Methods

    public void Create(Animator animator, AnimationClip enableClip, AnimationClip disableClip, PlayableNotifications notifications, string debugName = "ToggleAnimationGraph")
    {
        // Calling Create again destroys the previous graph and detaches its notifications before
        // building a new one.
        Dispose();

        m_graph = PlayableGraph.Create(debugName);
        m_graph.SetTimeUpdateMode(DirectorUpdateMode.GameTime);
        // Nothing plays until TransitionTo calls Play.
        m_graph.Stop();

        if (enableClip != null && disableClip != null)
        {
            // open mixer
            var enablePlayable = PlayableFinishedCallback.Create(m_graph, enableClip.CreatePlayable(m_graph), PlayableBehaviours.Open);
            var disablePlayable = PlayableFinishedCallback.Create(m_graph, disableClip.CreatePlayable(m_graph), PlayableBehaviours.Close);

            m_enableDuration = enableClip.length;
            m_disableDuration = disableClip.length;

            // single speed is not required
            m_singleEnableSpeed = 0;

            // create mixer playable
            m_result = AnimationMixerPlayable.Create(m_graph, 2);
            // The disable input starts at weight 1 and the enable input at 0, until a transition
            // sets the weights.
            m_result.ConnectInput(MixerClose, disablePlayable, 0, 1);
            m_result.ConnectInput(MixerOpen, enablePlayable, 0, 0);
            m_result.SetPropagateSetTime(true);
        }
        else
        {
            var clip = enableClip != null ? enableClip : disableClip;
            // The sign records which clip exists: an enable clip plays forward (+1) to enable, a
            // disable clip gets -1 so enabling plays it backward.
            var speed = enableClip != null ? 1f : -1f;

            m_singleEnableSpeed = speed;

            // create playables
            var clipPlayable = PlayableExtensions.CreatePlayable(clip, m_graph);
            m_result = PlayableFinishedCallback.Create(m_graph, clipPlayable, enableClip != null ? PlayableBehaviours.Open : PlayableBehaviours.Close);
            m_result.SetPropagateSetTime(true);
            // A single clip serves both directions, so both durations equal its length.
            m_enableDuration = m_disableDuration = clip.length;
        }

        // create playable output
        m_output = AnimationPlayableOutput.Create(m_graph, "ToggleAnimation", animator);
        m_output.AddNotificationReceiver(this);
        m_output.SetSourcePlayable(m_result);

        m_notifications = notifications;
        if (m_notifications != null)
        {
            m_notifications.AddOutput(m_output);
        }
    }

    public void Dispose()
    {
        if (m_graph.IsValid())
        {
            m_output.RemoveNotificationReceiver(this);

            if (m_notifications != null)
            {
                m_notifications.RemoveOutput(m_output);
                m_notifications = null;
            }

            m_graph.Destroy();
        }
    }

    public void TransitionTo(bool enabled)
    {
        // Before Create only the flags are stored; no animation runs.
        if (!m_graph.IsValid())
        {
            m_targetState = enabled;
            m_isEnabled = enabled;
        }
        else if (m_targetState != enabled)
        {
            m_targetState = enabled;
            if (m_graph.IsPlaying())
            {
                // When playing, the direction is reversed unless the playable sits at its start
                // (time 0 going forward, or at its duration going backward). Example: speed 1 at
                // time 0.4 of 1.0 becomes speed -1 and rewinds. If it sits at its start, the
                // requested pose is already shown, so the state is settled and the graph stops.
                var speed = m_result.GetSpeed();
                var time = m_result.GetTime();

                // reverse order
                if (speed > 0 ? time > 0 : time < m_result.GetDuration())
                {
                    m_result.SetSpeed(-speed);
                    m_output.PushNotification(m_result, enabled ? Notifications.Opening : Notifications.Closing, null);
                }
                else
                {
                    m_isEnabled = enabled;
                    m_graph.Stop();
                    m_output.PushNotification(m_result, enabled ? Notifications.Opened : Notifications.Closed, null);
                }
            }
            else if (m_singleEnableSpeed == 0)
            {
                // The requested clip alone gets weight, restarts from 0 and is limited to its own
                // length.
                m_result.SetInputWeight(MixerClose, enabled ? 0 : 1);
                m_result.SetInputWeight(MixerOpen, enabled ? 1 : 0);

                m_result.SetTime(0);
                m_result.SetSpeed(1);
                m_result.SetDuration(enabled ? m_enableDuration : m_disableDuration);

                m_graph.Play();
                m_output.PushNotification(m_result, enabled ? Notifications.Opening : Notifications.Closing, null);
            }
            else
            {
                // The clip starts at 0 when the request matches its natural direction, otherwise
                // at its end. Example: with only an enable clip (speed 1), disabling starts at the
                // clip length and plays at speed -1.
                m_result.SetTime(enabled == m_singleEnableSpeed > 0 ? 0 : m_enableDuration);
                m_result.SetSpeed(enabled ? m_singleEnableSpeed : -m_singleEnableSpeed);

                m_graph.Play();
                m_output.PushNotification(m_result, enabled ? Notifications.Opening : Notifications.Closing, null);
            }
        }
    }

    public void SetState(bool enabled)
    {
        if (!m_graph.IsValid())
        {
            m_targetState = enabled;
            m_isEnabled = enabled;
        }
        else
        {
            if (m_singleEnableSpeed == 0)
            {
                m_result.SetInputWeight(MixerClose, enabled ? 0 : 1);
                m_result.SetInputWeight(MixerOpen, enabled ? 1 : 0);
                m_result.SetTime(enabled ? m_enableDuration : m_disableDuration);
                m_result.SetDuration(enabled ? m_enableDuration : m_disableDuration);
            }
            else
            {
                // This is the reverse of TransitionTo's start time: the end pose of the requested
                // direction.
                m_result.SetTime(enabled != m_singleEnableSpeed > 0 ? 0 : m_enableDuration);
            }

            m_targetState = enabled;
            m_isEnabled = enabled;
            // Evaluate applies the pose once without playing the graph.
            m_graph.Evaluate();
            m_output.PushNotification(m_result, enabled ? Notifications.Opened : Notifications.Closed, null);
        }
    }

    #endregion

    #region INotificationReceiver

    void INotificationReceiver.OnNotify(Playable origin, INotification notification, object context)
    {
        // The notifications are shared static instances, so they are matched by identity.
        if (ReferenceEquals(notification, Notifications.Opened))
        {
            // The graph stops only when the reached state is still the target; a reversed
            // transition keeps running.
            if (m_targetState)
            {
                origin.GetGraph().Stop();
            }
            m_isEnabled = true;
        }
        else if (ReferenceEquals(notification, Notifications.Closed))
        {
            if (!m_targetState)
            {
                origin.GetGraph().Stop();
            }
            m_isEnabled = false;
        }
    }

    #endregion
}
