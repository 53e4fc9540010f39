/*
 * Wraps a Unity PlayableGraph that plays one clip on an Animator, with a PlayableFinishedCallback
 * playable between the clip and the output. Create builds the graph, and Play, Pause, Restart and
 * Stop drive it while pushing Started and Paused notifications through the output. When the
 * Finished notification comes back, the graph stops itself and rewinds. Create calls Destroy
 * first, so one instance can be rebuilt.
 */
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Playables;

public class SingleAnimationGraph : INotificationReceiver
{
    #region Fields

    private PlayableNotifications m_notifications;
    private PlayableGraph m_graph;
    private AnimationClipPlayable m_clipPlayable;
    private ScriptPlayable<PlayableFinishedCallback> m_callbackPlayable;
    private PlayableOutput m_output;

    #endregion

    #region Properties

    public bool IsPlaying => m_graph.IsValid() && m_graph.IsPlaying();
    public double Time => m_callbackPlayable.GetTime();
    public PlayableGraph Graph => m_graph;
    public AnimationClipPlayable ClipPlayable => m_clipPlayable;
    public ScriptPlayable<PlayableFinishedCallback> CallbackPlayable => m_callbackPlayable;
    public PlayableOutput Output => m_output;
    public static Notification Started => Notifications.Started;
    public static Notification Paused => Notifications.Paused;
    public static Notification Finished => Notifications.Finished;

    #endregion

    #region Methods

    public void Create(Animator animator, AnimationClip clip, PlayableNotifications notifications)
    {
        // Releases any earlier graph and unregisters its output, so calling Create again does not
        // leave the old graph alive.
        Destroy();

        m_graph = PlayableGraph.Create("SingleAnimationGraph");
        m_graph.SetTimeUpdateMode(DirectorUpdateMode.GameTime);
        // The graph starts stopped and only advances with game time after Play.
        m_graph.Stop();

        // create playables
        m_clipPlayable = AnimationClipPlayable.Create(m_graph, clip);
        m_callbackPlayable = PlayableFinishedCallback.Create(m_graph, m_clipPlayable, PlayableBehaviours.Finished);
        // Setting time on the callback playable also sets it on the clip input, so Restart, Stop
        // and the finish handler rewind the clip through it.
        m_callbackPlayable.SetPropagateSetTime(true);

        // create playable output
        m_output = AnimationPlayableOutput.Create(m_graph, "SingleAnimation", animator);
        m_output.AddNotificationReceiver(this);
        m_output.SetSourcePlayable(m_callbackPlayable);

        m_notifications = notifications;
        if (m_notifications != null)
        {
            m_notifications.AddOutput(m_output);
        }
    }

    public void Destroy()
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

    public void Play()
    {
        // Started is pushed only on a real change from stopped to playing, so repeated Play calls
        // don't send it twice.
        if (!m_graph.IsPlaying())
        {
            m_graph.Play();
            m_output.PushNotification(m_callbackPlayable, Started, null);
        }
    }

    public void Pause()
    {
        if (m_graph.IsPlaying())
        {
            m_graph.Stop();
            m_output.PushNotification(m_callbackPlayable, Paused, null);
        }
    }

    public void Restart()
    {
        m_callbackPlayable.SetTime(0);
        Play();
    }

    public void Stop()
    {
        Pause();
        m_callbackPlayable.SetTime(0);
        // Evaluates once so the Animator shows the first frame even though the graph is stopped.
        m_graph.Evaluate();
    }

    #endregion

    #region INotificationReceiver

    void INotificationReceiver.OnNotify(Playable origin, INotification notification, object context)
    {
        // Finished is matched by reference; stopping and rewinding here leaves the graph ready for
        // the next Play to start from the beginning.
        if (ReferenceEquals(notification, Notifications.Finished))
        {
            origin.GetGraph().Stop();
            origin.SetTime(0);
        }
    }

    #endregion
}
