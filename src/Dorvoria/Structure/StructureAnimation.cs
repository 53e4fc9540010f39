/*
 * Runs the opening, running and closing animation states of a structure and reports each change
 * through StateChanged. SetOpen sets a target final state, and AdvanceState moves the current
 * state one stage toward it and picks that stage's animation. On the server, each stage schedules
 * the next step for when the current clip ends and marks everything dirty for sync. Clients
 * receive the state, an animation index and a playback time, and apply them without scheduling.
 * Index 0 is the open clip, 1 the close clip and 2 onward the run clips; save and late load use
 * the same numbering.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;
using static System.Math;
using Random = UnityEngine.Random;

/// <summary>
/// Serialized state: Current state
/// Serialized state: Current animation
/// Serialized state: Final state
/// </summary>
public class StructureAnimation : NetworkBehaviour, IPersistentBehaviourLateLoad<DataStructureAnimation>
{
    [NotNull, SerializeField] private SimpleAnimation m_openAnimation;
    [NotNull, SerializeField] private SimpleAnimation m_closeAnimation;
    [NotNull, SerializeField] private SimpleAnimation[] m_runAnimations = EmptyArray<SimpleAnimation>.Value;
    /// <summary>
    /// Random factor range for ExitDuration, computed in OnEnable.
    /// </summary>
    [SerializeField] private Vector2 m_hidingTimeMultiplierRange = new Vector2(1.2f, 1.6f);

    private SimpleAnimation m_currentAnimation;
    private StructureState m_currentState;
    /// <summary>
    /// Starts targeting Opened, so Start opens a fresh structure.
    /// </summary>
    private StructureState m_finalState = StructureState.Opened;
    private float m_exitDuration;
    /// <summary>
    /// Passed by reference to OnUpdate when the next state step is scheduled.
    /// </summary>
    private long m_advanceStateVersion;

    public event Action<StructureState, double> StateChanged;

    public SimpleAnimation CurrentAnimation => m_currentAnimation;
    [Display] public StructureState CurrentState => m_currentState;
    [Display] public StructureState FinalState => m_finalState;
    /// <summary>
    /// Time left in the current loop of the clip. Example: clip 3 s and time 7.5 s give 3 − 1.5 =
    /// 1.5 s; with no animation it is 0.
    /// </summary>
    [Display] public float NextStateChange => m_currentAnimation != null ? m_currentAnimation.ClipLength - (float)m_currentAnimation.Time % m_currentAnimation.ClipLength : 0;
    [Display, Tooltip("Time before eruption that this structure starts to hide")] public float ExitDuration => m_exitDuration;

    private void OnEnable()
    {
        // Example: factor 1.5, first run clip 4 s and close clip 2 s give 8 s; with no run clips
        // only the close clip counts.
        m_exitDuration = Random.Range(m_hidingTimeMultiplierRange.x, m_hidingTimeMultiplierRange.y) * (m_runAnimations.Length > 0 ? m_runAnimations[0].ClipLength : 0) + m_closeAnimation.ClipLength;
    }

    private void Start()
    {
        if (m_currentState == StructureState.InitialState)
            SetFinalState(StructureState.Opened);
    }

    public override bool OnSerialize(NetworkWriter writer, bool initialState)
    {
        // The full state is written on every update, not only in the initial state.
        writer.WritePackedUInt32((uint)m_currentState);

        int animationIndex = GetIndexFromAnimation(m_currentAnimation);
        // No index means no animation, and the time is then omitted; OnDeserialize reads the
        // fields in the same order.
        writer.WriteNullablePackedUInt(animationIndex < 0 ? (uint?)null : (uint?)animationIndex);
        if (animationIndex >= 0)
            writer.WriteFloat((float)m_currentAnimation.Time);

        return true;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        var newState = (StructureState)reader.ReadPackedUInt32();

        uint? newAnimationIndex = reader.ReadNullablePackedUInt();
        if (newAnimationIndex.HasValue)
            SetCurrentAnimation(GetAnimationByIndex((int)newAnimationIndex.Value), reader.ReadSingle());
        else
            SetCurrentAnimation(null);

        // The state is applied after the animation, so StateChanged reports the new animation's
        // time.
        ChangeState(newState);
    }

    public void SetOpen(bool open)
    {
        SetFinalState(open ?
            StructureState.Opened
            : StructureState.Closed);
    }

    public void SetDead()
    {
        ChangeState(StructureState.Dead);
    }

    private void SetFinalState(StructureState newFinalState)
    {
        m_finalState = newFinalState;

        // With no animation playing, nothing will trigger the next step, so the state advances at
        // once. Otherwise the server replans the step, and the new target takes effect when the
        // current clip ends.
        if (m_currentAnimation == null)
        {
            AdvanceState();
        }
        else
        {
            if (NetworkServer.active)
                PlanNextStateChange();
        }
    }

    private void SetStateAndAnimationImmediate(StructureState newState)
    {
        SetCurrentAnimation(GetAnimationForState(newState));
        SetStateImmediate(newState);

    }

    private void SetStateImmediate(StructureState newState)
    {
        ChangeState(newState);

        if (NetworkServer.active)
        {
            PlanNextStateChange();

            // Marks every field dirty so the whole state is sent.
            SetDirtyBit(uint.MaxValue);
        }
    }

    private void ChangeState(StructureState newState)
    {
        m_currentState = newState;
        StateChanged?.Invoke(m_currentState, m_currentAnimation != null ? m_currentAnimation.Time % m_currentAnimation.ClipLength : 0);
    }

    private bool SetCurrentAnimation(SimpleAnimation newCurrentAnimation, float? newTime = null)
    {
        var oldAnimation = m_currentAnimation;
        m_currentAnimation = newCurrentAnimation;

        bool animationChanged = oldAnimation != m_currentAnimation;
        if (animationChanged && oldAnimation != null)
            oldAnimation.Stop();

        if (m_currentAnimation != null)
        {
            // An animation that is already playing is not restarted, so reselecting it keeps its
            // progress.
            if(!m_currentAnimation.IsPlaying)
            {
                m_currentAnimation.Restart();
                m_currentAnimation.Evaluate(); // Set mesh to a reasonable value
            }
            
            // An explicit time counts as a change even when the animation is the same.
            if (newTime != null)
            {
                animationChanged = true;
                m_currentAnimation.Time = newTime.Value;
            }
        }

        return animationChanged;
    }

    private void PlanNextStateChange()
    {
        if (m_currentAnimation == null) // Current state will never change (closed/dead/exited)
        {
            return;
        }

        // Schedules OnNextStateChange using the remaining clip time from NextStateChange.
        this.OnUpdate(NextStateChange, OnNextStateChange, s => ref s.m_advanceStateVersion, false);
    }

    private static void OnNextStateChange(StructureAnimation comp)
    {
        comp.AdvanceState();
    }

    private void AdvanceState()
    {
        var newState = m_currentState;

        // Example: Closed with target Opened becomes Opening, and Opening with target Closed
        // becomes Closing. Opened with target Opened stays Opened but picks a fresh random run
        // clip, while Dead and any other state stay unchanged.
        switch (m_currentState)
        {
            case StructureState.InitialState:
            case StructureState.Closing:
            case StructureState.Closed:
                newState = m_finalState == StructureState.Opened ?
                    StructureState.Opening
                    : StructureState.Closed;
                break;
            case StructureState.Opening:
            case StructureState.Opened:
                newState = m_finalState == StructureState.Opened ?
                    StructureState.Opened
                    : StructureState.Closing;
                break;
        }

        SetStateAndAnimationImmediate(newState);
    }

    private SimpleAnimation GetAnimationForState(StructureState state)
    {
        switch (state)
        {
            case StructureState.Opening:
                return m_openAnimation;
            case StructureState.Opened:
                // With no run clips, Opened has no animation, so no further step is scheduled.
                if (m_runAnimations.Length == 0)
                    return null;

                return m_runAnimations[Random.Range(0, m_runAnimations.Length)];
            case StructureState.Closing:
                return m_closeAnimation;
            default:
                return null;
        }
    }

    private SimpleAnimation GetAnimationByIndex(int animationIndex)
    {
        if (animationIndex < 0)
            return null;

        if (animationIndex == 0)
            return m_openAnimation;
        if (animationIndex == 1)
            return m_closeAnimation;

        // An index past the last run clip is clamped to the last one.
        return m_runAnimations[Min(animationIndex - 2, m_runAnimations.Length - 1)];
    }

    private int GetIndexFromAnimation(SimpleAnimation animation)
    {
        if (animation == null)
            return -1;
        if (animation == m_openAnimation)
            return 0;
        if (animation == m_closeAnimation)
            return 1;

        var index = Array.IndexOf(m_runAnimations, animation);
        if (index >= 0)
            return index + 2;

        // An animation that is in none of the lists maps to the first run clip's index.
        return 2;
    }

    void IPersistentBehaviourBase<DataStructureAnimation>.Save(DataStructureAnimation data)
    {
        data.CurrentState = m_currentState;
        data.FinalState = m_finalState;
        data.CurrentAnimationIndex = GetIndexFromAnimation(m_currentAnimation);
        data.CurrentTime = m_currentAnimation != null ? (float)m_currentAnimation.Time : 0;
    }

    void IPersistentBehaviourLateLoad<DataStructureAnimation>.LateLoad(DataStructureAnimation data)
    {
        // Restores the target, then the animation and time, then the state; SetStateImmediate also
        // replans the next step on the server.
        m_finalState = data.FinalState;
        SetCurrentAnimation(GetAnimationByIndex(data.CurrentAnimationIndex), data.CurrentTime);
        SetStateImmediate(data.CurrentState);
    }
}
