/*
 * Drives an Animator through a PlayableGraph whose mixer blends a close clip, an open clip, a
 * looping standby clip and a looping run clip, moving a packable object between Closed, Opening,
 * StandBy, Running and Closing. SetState either snaps instantly or calls TransitionToState, which
 * starts or reverses an open or close animation. Timed transitions continue in OnNotify when the
 * output reports Opened or Closed, choosing the next playback from the target state. StateChanged
 * fires only when the current or target state actually changes. Create must run first, because
 * every other method uses the graph and animator it sets up.
 */
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Playables;

public delegate void PackableStateChangedDelegate(bool targetStateChanged);

public class PackableAnimationGraph : System.IDisposable, INotificationReceiver
{
    /// <summary>
    /// The argument is true when raised by WriteTargetState and false when raised by
    /// WriteCurrentState.
    /// </summary>
    public event PackableStateChangedDelegate StateChanged;

    /// <summary>
    /// False before Create and after Dispose, because destroying the graph invalidates it.
    /// </summary>
    public bool IsInitialized => m_graph.IsValid();

    public PlayableGraph Graph => m_graph;

    public PackableState CurrentState => m_currentState;

    public PackableState TargetState => m_targetState;

    public Playable ActivePlayable => m_activePlayable;

    /// <summary>
    /// For example, an active playable at 0.3 s of a 1.2 s duration gives 0.25.
    /// </summary>
    public float NormalizedTime => (float)(m_activePlayable.GetTime() / m_activePlayable.GetDuration());

    /// <summary>
    /// The mixer speed is negated when a transition reverses midway, so the same playable then
    /// reads backwards. For example, open at normalized 0.4 with speed 1 gives 0.4, and after a
    /// reversal to Closing with speed -1 it gives 0.6.
    /// </summary>
    public float StateProgress
    {
        get
        {
            if (m_mixer.GetSpeed() > 0d)
            {
                return NormalizedTime;
            }

            return 1 - NormalizedTime;
        }
    }

    /// <summary>
    /// Mixer input indices. Create connects each clip to the slot of the same name, and every
    /// weight, pause and play call addresses inputs through these.
    /// </summary>
    private const int MixerClose = 0;
    private const int MixerOpen = 1;
    private const int MixerStandby = 2;
    private const int MixerRun = 3;

    private PlayableGraph m_graph;

    private AnimationClipPlayable m_standby;
    private AnimationClipPlayable m_run;

    private ScriptPlayable<PlayableFinishedCallback> m_closeFinished;
    private ScriptPlayable<PlayableFinishedCallback> m_openFinished;

    private AnimationMixerPlayable m_mixer;

    private AnimationPlayableOutput m_output;

    private Animator m_animator;
    private Playable m_activePlayable;

    /// <summary>
    /// Cached clip lengths, passed to DisableLooping when a standby or run loop is left for
    /// closing.
    /// </summary>
    private double m_standbyLength;

    private double m_runLength;

    /// <summary>
    /// Captured in Create, then restored by Dispose and by WriteCurrentState for any state other
    /// than StandBy or Running.
    /// </summary>
    private AnimatorCullingMode m_originalCullingMode;

    private PackableState m_currentState = PackableState.Closed;
    private PackableState m_targetState = PackableState.Closed;

    public void Create(Animator animator, AnimationClip close, AnimationClip open, AnimationClip standby, AnimationClip run)
    {
        // Releases any earlier graph and restores the earlier animator's culling mode, so Create
        // can be called again.
        Dispose();

        m_graph = PlayableGraph.Create("PackModuleGraph");
        // The graph's time source follows the animator's update mode, so both advance on the same
        // clock.
        m_graph.SetTimeUpdateMode(GetGraphUpdateMode(animator.updateMode));

        m_animator = animator;
        m_originalCullingMode = animator.cullingMode;
        m_standbyLength = standby.length;
        m_runLength = run.length;

        // Open and close are wrapped in PlayableFinishedCallback playables, and OnNotify reacts to
        // the Opened and Closed notifications that reach this object.
        m_closeFinished = PlayableFinishedCallback.Create(m_graph, close.CreatePlayable(m_graph), PlayableBehaviours.Close);
        m_openFinished = PlayableFinishedCallback.Create(m_graph, open.CreatePlayable(m_graph), PlayableBehaviours.Open);
        m_standby = AnimationClipPlayable.Create(m_graph, standby);
        m_run = AnimationClipPlayable.Create(m_graph, run);

        m_mixer = AnimationMixerPlayable.Create(m_graph, 4);
        // Only the close input gets weight 1 here, since ConnectInput defaults the weight to 0, so
        // the initial pose is the close clip.
        m_mixer.ConnectInput(MixerClose, m_closeFinished, 0, 1f);
        m_mixer.ConnectInput(MixerOpen, m_openFinished, 0);
        m_mixer.ConnectInput(MixerStandby, m_standby, 0);
        m_mixer.ConnectInput(MixerRun, m_run, 0);

        m_activePlayable = m_closeFinished;

        // Loops stay paused until PlayStandBy or PlayRun selects them.
        m_standby.Pause();
        m_run.Pause();

        m_output = AnimationPlayableOutput.Create(m_graph, "PackModule", animator);
        // Registering this object lets OnNotify receive the notifications raised on this output.
        m_output.AddNotificationReceiver(this);
        m_output.SetSourcePlayable(m_mixer);

        m_currentState = PackableState.Closed;
        m_targetState = PackableState.Closed;

        // Graph is created stopped, ie. we're at the right state.
    }

    /// <summary>
    /// Safe to call twice, because the graph is invalid after the first Destroy and the block is
    /// skipped.
    /// </summary>
    public void Dispose()
    {
        if (m_graph.IsValid())
        {
            m_output.RemoveNotificationReceiver(this);

            m_graph.Destroy();
            m_animator.cullingMode = m_originalCullingMode;
            m_animator = null;
        }
    }

    /// <summary>
    /// Switches weight from close to open and starts the open clip. The Opened notification then
    /// hands control to OnNotify.
    /// </summary>
    private void PlayOpen()
    {
        m_mixer.SetInputWeight(MixerOpen, 1f);
        m_mixer.SetInputWeight(MixerClose, 0f);

        m_mixer.GetInput(MixerOpen).Restart();
        m_mixer.GetInput(MixerClose).Pause();

        // Resets a negative speed left behind by a reversed transition in TransitionToState.
        m_mixer.SetSpeed(1.0);
        // The graph may have been stopped by SetClosed, so it has to be played again.
        m_graph.Play();

        m_activePlayable = m_openFinished;

        WriteCurrentState(PackableState.Opening);
    }

    private void PlayClose()
    {
        m_mixer.SetInputWeight(MixerOpen, 0f);
        m_mixer.SetInputWeight(MixerClose, 1f);

        m_mixer.GetInput(MixerOpen).Pause();
        m_mixer.GetInput(MixerClose).Restart();

        m_mixer.SetSpeed(1.0);
        m_graph.Play();

        m_activePlayable = m_closeFinished;

        WriteCurrentState(PackableState.Closing);
    }

    /// <summary>
    /// Keeps the open input at weight 1, paused at its last frame, alongside the standby loop. The
    /// run loop is stopped so only one loop advances.
    /// </summary>
    private void PlayStandBy()
    {
        m_standby.EnableLooping();

        m_mixer.SetInputWeight(MixerOpen, 1f);
        m_mixer.SetInputWeight(MixerClose, 0f);

        m_mixer.SetInputWeight(MixerStandby, 1f);
        m_mixer.SetInputWeight(MixerRun, 0f);

        m_mixer.GetInput(MixerOpen).Pause();
        m_mixer.GetInput(MixerClose).Pause();

        m_mixer.GetInput(MixerStandby).Play();
        m_mixer.GetInput(MixerRun).Stop();

        m_mixer.SetSpeed(1.0);

        // Parks the open clip at its end in case this is reached straight after Opened or from
        // Running.
        m_openFinished.SetTime(m_openFinished.GetDuration());

        m_graph.Play();

        m_activePlayable = m_standby;

        WriteCurrentState(PackableState.StandBy);
    }

    private void PlayRun()
    {
        m_run.EnableLooping();

        m_mixer.SetInputWeight(MixerOpen, 1f);
        m_mixer.SetInputWeight(MixerClose, 0f);

        m_mixer.SetInputWeight(MixerStandby, 0f);
        m_mixer.SetInputWeight(MixerRun, 1f);

        m_mixer.GetInput(MixerOpen).Pause();
        m_mixer.GetInput(MixerClose).Pause();

        m_mixer.GetInput(MixerStandby).Stop();
        m_mixer.GetInput(MixerRun).Play();

        m_mixer.SetSpeed(1.0);

        m_openFinished.SetTime(m_openFinished.GetDuration());

        m_graph.Play();

        m_activePlayable = m_run;

        WriteCurrentState(PackableState.Running);
    }

    /// <summary>
    /// Final step of closing, reached from the Closed notification or from an instant SetState.
    /// Loops are rewound so a later PlayStandBy or PlayRun starts them from time 0.
    /// </summary>
    private void SetClosed()
    {
        m_run.Pause();
        m_run.SetTime(0.0);
        m_standby.Pause();
        m_standby.SetTime(0.0);

        m_mixer.SetInputWeight(MixerStandby, 0f);
        m_mixer.SetInputWeight(MixerRun, 0f);

        // Evaluates once with the loop weights at zero so the closed pose is written before the
        // stopped graph stops updating.
        m_graph.Evaluate();
        // Stopping the graph causes global name collisions of animation clips. We always want Close to win in this case.
        m_graph.Stop();

        m_activePlayable = m_closeFinished;

        WriteCurrentState(PackableState.Closed);
    }

    /// <summary>
    /// Holds the fully open pose without writing a current state. Callers follow it with
    /// PlayStandBy or PlayRun, which do.
    /// </summary>
    private void SnapOpen()
    {
        m_mixer.SetInputWeight(MixerOpen, 1f);
        m_mixer.SetInputWeight(MixerClose, 0f);

        m_mixer.SetInputWeight(MixerStandby, 0f);
        m_mixer.SetInputWeight(MixerRun, 0f);

        m_mixer.GetInput(MixerOpen).Pause();
        m_mixer.GetInput(MixerClose).Pause();

        m_mixer.GetInput(MixerStandby).Pause();
        m_mixer.GetInput(MixerRun).Pause();

        m_openFinished.SetTime(m_openFinished.GetDuration());

        m_activePlayable = m_openFinished;

        m_graph.Evaluate();
    }

    /// <summary>
    /// Callers follow this with SetClosed, which evaluates again, stops the graph and records
    /// Closed.
    /// </summary>
    private void SnapClosed()
    {
        m_mixer.SetInputWeight(MixerOpen, 0f);
        m_mixer.SetInputWeight(MixerClose, 1f);

        m_mixer.SetInputWeight(MixerStandby, 0f);
        m_mixer.SetInputWeight(MixerRun, 0f);

        m_mixer.GetInput(MixerOpen).Pause();
        m_mixer.GetInput(MixerClose).Pause();

        m_mixer.GetInput(MixerStandby).Pause();
        m_mixer.GetInput(MixerRun).Pause();

        m_closeFinished.SetTime(m_closeFinished.GetDuration());

        m_activePlayable = m_closeFinished;

        m_graph.Evaluate();
    }

    /// <summary>
    /// Culling is adjusted on every call, even when the state is unchanged. Listeners are notified
    /// last, after the graph has been evaluated.
    /// </summary>
    private void WriteCurrentState(PackableState newState)
    {
        // PackableState is tested as bit flags, so this matches StandBy or Running.
        if ((newState & (PackableState.StandBy | PackableState.Running)) != 0)
        {
            // The animator has culling enabled. It will not update at all if CullingMode.CullCompletely is off-screen.
            // Unfortunately, we need to keep the animato graph running, so we have to turn off culling temorarily.
            // This is pretty hackish, but it seems to work and give same timings as the character animators for keeping turrets
            // and legs in the same phase.

            m_animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
            m_graph.Evaluate();
            m_animator.cullingMode = AnimatorCullingMode.CullCompletely;
        }
        else
        {
            // Save some CPU by restoring the original culling mode here.
            m_animator.cullingMode = m_originalCullingMode;
        }

        if (m_currentState != newState)
        {
            m_currentState = newState;
            StateChanged?.Invoke(false);
        }
    }
    
    /// <summary>
    /// Called before any playback change in SetState and TransitionToState, so listeners see the
    /// new target before the current state moves.
    /// </summary>
    private void WriteTargetState(PackableState targetState)
    {
        if (m_targetState != targetState)
        {
            m_targetState = targetState;
            StateChanged?.Invoke(true);
        }
    }

    /// <summary>
    /// Any animator mode other than UnscaledTime, including physics-driven updates, maps to scaled
    /// game time.
    /// </summary>
    private static DirectorUpdateMode GetGraphUpdateMode(AnimatorUpdateMode updateMode)
    {
        if (updateMode == AnimatorUpdateMode.UnscaledTime)
            return DirectorUpdateMode.UnscaledGameTime;

        return DirectorUpdateMode.GameTime;
    }

    /// <summary>
    /// When Opened arrives, the target decides the next step: Running or StandBy start their loop,
    /// and any other target closes again straight away. Closed always finishes the close, whatever
    /// the target.
    /// </summary>
    void INotificationReceiver.OnNotify(Playable origin, INotification notification, object context)
    {
        if (notification == Notifications.Opened)
        {
            if (m_targetState == PackableState.Running)
                PlayRun();
            else if (m_targetState == PackableState.StandBy)
                PlayStandBy();
            else
                PlayClose();
        }
        else if (notification == Notifications.Closed)
            SetClosed();
    }

    /// <summary>
    /// Selects between an immediate snap and an animated transition.
    /// </summary>
    public void SetState(PackableState state, bool instant)
    {
        if (instant)
            SetState(state);
        else
            TransitionToState(state);
    }

    /// <summary>
    /// Acts only on Closed, StandBy and Running. Any other value leaves both states untouched.
    /// </summary>
    public void SetState(PackableState newState)
    {
        if (newState == PackableState.Closed)
        {
            // Re-enable animator so it's evaluated according to the animation graph normally.
            m_animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;

            WriteTargetState(PackableState.Closed);
            // Snaps the close clip to its end, then SetClosed records Closed and restores the
            // original culling mode through WriteCurrentState.
            SnapClosed();
            SetClosed();
        }
        else if (newState == PackableState.StandBy)
        {
            WriteTargetState(PackableState.StandBy);
            SnapOpen();
            PlayStandBy();
        }
        else if (newState == PackableState.Running)
        {
            WriteTargetState(PackableState.Running);
            SnapOpen();
            PlayRun();
        }
    }

    /// <summary>
    /// The target is written first, so a later Opened notification reads it even when no playback
    /// change is made here. For example, while Opening, switching the target between StandBy and
    /// Running only changes which loop OnNotify starts.
    /// </summary>
    public void TransitionToState(PackableState newState)
    {
        WriteTargetState(newState);

        if (m_currentState == PackableState.Closed)
        {
            if (newState != PackableState.Closed)
                PlayOpen();
        }
        else if (m_currentState == PackableState.Closing)
        {
            if (newState != PackableState.Closed)
            {
                // Reverses the clip from its current position instead of restarting it. For
                // example, speed 1 becomes -1, and m_activePlayable keeps the same clip, so
                // StateProgress flips through its sign.
                m_mixer.SetSpeed(-m_mixer.GetSpeed());
                WriteCurrentState(PackableState.Opening);
            }
        }
        else if (m_currentState == PackableState.Opening)
        {
            if (newState == PackableState.Closed)
            {
                m_mixer.SetSpeed(-m_mixer.GetSpeed());
                WriteCurrentState(PackableState.Closing);
            }
        }
        else if (m_currentState == PackableState.StandBy)
        {
            // From a loop, DisableLooping is called with the clip length before closing.
            if (newState == PackableState.Closed)
            {
                m_standby.DisableLooping(m_standbyLength);
                PlayClose();
            }
            else if (newState == PackableState.Running)
                PlayRun();
        }
        else if (m_currentState == PackableState.Running)
        {
            if (newState == PackableState.Closed)
            {
                m_run.DisableLooping(m_runLength);
                PlayClose();
            }
            else if (newState == PackableState.StandBy)
                PlayStandBy();
        }
    }
}
