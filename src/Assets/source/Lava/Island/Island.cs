/*
 * A scene singleton that cycles through an ordered list of island states, moving a 0..1 normalized
 * time forward each frame and wrapping to the next state when it reaches 1. Each state change
 * notifies static listener sets under a guard that rejects recursive changes. Timing queries
 * measure seconds from the start of the current state: time since and until eruption, the time
 * between two states, and whether and how closely the clock approaches a window. The current index
 * and normalized time are sent over the network and stored in save data.
 */
using Rock;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

[DefaultExecutionOrder(-10)]
public class Island : NetworkBehaviour, IPersistentBehaviour<DataIsland>
{
    /// <summary>
    /// Cached singleton: replaced in Awake, cleared in OnDestroy, and looked up lazily by Current
    /// when empty.
    /// </summary>
    private static Island m_instance;

    /// <summary>
    /// Static sets, so handlers outlive any single Island, and adding the same delegate twice
    /// registers it only once. The init-or-changed set also fires on initial activation; the other
    /// fires only on real changes.
    /// </summary>
    private static HashSet<Action<Island>> m_stateChanged = new HashSet<Action<Island>>();
    private static HashSet<Action<Island>> m_stateInitOrChanged = new HashSet<Action<Island>>();
    /// <summary>
    /// Scratch array that ActivateState fills from a listener set and iterates, so the set itself
    /// is not enumerated while handlers run.
    /// </summary>
    private Action<Island>[] m_tmpActions = EmptyArray<Action<Island>>.Value;
    [SerializeField, Range(0f, 200f), Tooltip("How fast time elapses for island state, useful for testing")]
    private float m_timeMultiplier = 1f;
    /// <summary>
    /// Awake resets out-of-range values to 0; the index accessors also take it modulo the state
    /// count.
    /// </summary>
    [SerializeField]
    private int m_currentState;
    [SerializeField, Range(0f, 1f), Tooltip("Time to next state change")]
    private float m_normalizedTime;
    [SerializeField, Tooltip("Island states in order they are cycled.")]
    private IslandState[] m_states = EmptyArray<IslandState>.Value;
    [SerializeField, Tooltip("State which represents eruption.")]
    private IslandState m_eruptionState;
    [SerializeField, Tooltip("State used when volcano is silenced.")]
    private IslandState m_normal;
    [SerializeField, NotNull]
    private LavaSource[] m_lavaSources = EmptyArray<LavaSource>.Value;
    [SerializeField, NotNull, Tooltip("Island layers")]
    private IslandLevels m_levels;
    private IslandState m_beforeEruption;
    /// <summary>
    /// Sum of all state lengths, recomputed in Awake and SetStates.
    /// </summary>
    private float m_cycleLength;
    private bool m_isChangingState;

    /// <summary>
    /// Network sync is throttled to at most once every 2 seconds, on the unreliable channel.
    /// </summary>
    public Island()
    {
        m_sendInterval = 2f;
        m_channel = Channels.DefaultUnreliable;
    }

    public static event Action<Island> StateChanged
    {
        add => m_stateChanged.Add(value);
        remove => m_stateChanged.Remove(value);
    }

    public static event Action<Island> StateInitOrChanged
    {
        add => m_stateInitOrChanged.Add(value);
        remove => m_stateInitOrChanged.Remove(value);
    }

    public static Island Current
    {
        get
        {
            if (m_instance == null)
            {
                m_instance = UnityObjectExtensions.Find<Island>(true);
            }
            return m_instance;
        }
    }

    public static IslandState CurrentState => (Current == null) ? null : Current.State;
    public static float CurrentNormalizedTime => (Current == null) ? 0f : Current.NormalizedTime;

    /// <summary>
    /// Passes outside a valid scene; otherwise both lists are sorted by instance ID, so order does
    /// not matter but duplicates or missing entries fail.
    /// </summary>
    [Validate("Island must contain all lava source in the scene")]
    private bool HasLavaSources
    {
        get => !gameObject.scene.IsValid() || UnityObjectExtensions.FindAll<LavaSource>(true)
            .OrderBy(s => s.GetInstanceID())
            .SequenceEqual(m_lavaSources.OrderBy(s => s.GetInstanceID()));
    }

    [Validate("Lava sources must be sorted by their index")]
    private bool AreLavaSourcesOrdered => m_lavaSources.SequenceEqual(m_lavaSources.OrderBy(s => s.Index));

    public ArrayReader<LavaSource> LavaSources => m_lavaSources;

    public IslandLevels Levels => m_levels;

    public IslandState EruptionState => m_eruptionState;

    public IslandState BeforeEruptionState => m_beforeEruption;

    public IslandState NormalState => m_normal;

    [Display]
    public IslandState State => m_states.Length == 0 ? null : m_states[StateIndex];

    [Display]
    public IslandState NextState => m_states.Length == 0 ? null : m_states[NextStateIndex];

    public IslandState PreviousState => m_states.Length == 0 ? null : m_states[PreviousStateIndex];

    public int StateIndex => m_currentState % m_states.Length;

    public int NextStateIndex => (m_currentState + 1) % m_states.Length;

    /// <summary>
    /// Adding the length keeps the result non-negative: with 4 states and index 0 this gives (0 - 1
    /// + 4) % 4 = 3.
    /// </summary>
    public int PreviousStateIndex => ((m_currentState - 1) + m_states.Length) % m_states.Length;

    /// <summary>
    /// For example, normalized time 0.25 in a 40 s state gives 10 s.
    /// </summary>
    [Display]
    public float StateElapsedTime => m_normalizedTime * State.LengthSeconds;

    public float StateRemainingTime => (1f - m_normalizedTime) * State.LengthSeconds;

    /// <summary>
    /// 0..1, if this overflows it will move onto next state
    /// </summary>
    public float NormalizedTime => m_normalizedTime;

    public float CycleLength => m_cycleLength;

    [Display]
    public float TimeSinceEruption
    {
        // Walks backwards from the previous state, adding full lengths until it meets the eruption
        // state. With [Eruption 30, A 60, B 90] and B at 0.5, the result is 45 + 60 = 105. During
        // eruption itself, the walk wraps back to the current index and returns infinity.
        get
        {
            float time = StateElapsedTime;
            int index = PreviousStateIndex;
            IslandState previousState;

            while((previousState = m_states[index]) != m_eruptionState)
            {
                time += previousState.LengthSeconds;

                index--;
                if (index < 0)
                {
                    index = m_states.Length - 1;
                }

                if (index == m_currentState)
                {
                    return float.PositiveInfinity;
                }
            }

            return time;
        }
    }

    [Display]
    public float TimeToEruption
    {
        // Walks states from the current one onwards; the current state contributes only its
        // remaining time, so the result is 0 while erupting and infinity if no eruption state is
        // met.
        get
        {
            float result = 0f;
            foreach (var state in StateCycle)
            {
                if (state == m_eruptionState)
                {
                    return result;
                }

                if (state == State)
                {
                    result += StateRemainingTime;
                }
                else
                {
                    result += state.LengthSeconds;
                }
            }

            return float.PositiveInfinity;
        }
    }

    /// <summary>
    /// States of the island, in the order as they are cycled in.
    /// Use <see cref="StateIndex"/>, <see cref="NextStateIndex"/> and <see cref="PreviousStateIndex"/> to find current, next and previous states.
    /// </summary>
    public ArrayReader<IslandState> States => m_states;
    public IslandStateIterator StateCycle => new IslandStateIterator(m_states, StateIndex);
    public IslandStateIterator NextStateCycle => new IslandStateIterator(m_states, NextStateIndex);

    /// <summary>
    /// A second Island destroys the older one's game object and takes over the singleton. The state
    /// before eruption is the previous index cyclically, so with 4 states and eruption at 0 it is
    /// index 3.
    /// </summary>
    private void Awake()
    {
        if (m_instance != null && m_instance != this)
        {
            Destroy(m_instance.gameObject);
        }

        m_instance = this;
        m_cycleLength = 0f;

        foreach (var state in m_states)
        {
            m_cycleLength += state.LengthSeconds;
        }

        int eruptionIndex = Array.IndexOf(m_states, m_eruptionState);
        m_beforeEruption = m_states.Length == 0 ? null : m_states[(eruptionIndex - 1 + m_states.Length) % m_states.Length];

        if (m_currentState < 0 || m_currentState >= m_states.Length)
        {
            m_currentState = 0;
        }
    }

    private void OnDestroy()
    {
        if (m_instance == this)
        {
            m_instance = null;
        }
    }

    /// <summary>
    /// Activating with isInit true notifies only the init-or-changed listeners.
    /// </summary>
    private void Start()
    {
        Debug.Log("Island Start");
        ActivateState(true);
    }

    private void Update()
    {
        // A 60 s state with 0.5 s frame time and both multipliers at 1 advances by about 0.0083.
        // On reaching 1, ChangeState resets the time to 0 and drops any overshoot. Forcing the
        // change keeps a single-state list restarting its only state.
        m_normalizedTime += Time.deltaTime / State.LengthSeconds * m_timeMultiplier * DevSettings.Instance.IslandTimeMultiplier;

        if (m_normalizedTime >= 1f)
        {
            ChangeState(NextStateIndex, false, true);
        }

        // Marking dirty every frame lets the network layer send whenever its interval allows.
        SetDirtyBit(uint.MaxValue);
    }

    /// <summary>
    /// Not forced, so requesting the current index does nothing and keeps the elapsed time.
    /// </summary>
    public void SetState(int newState)
    {
        ChangeState(newState, false);
    }

    /// <summary>
    /// States not in the list are ignored; a known state is applied as initialization, so
    /// StateChanged listeners are not called.
    /// </summary>
    public void LoadState(IslandState state)
    {
        int stateIndex = Array.IndexOf(m_states, state);
        if (stateIndex >= 0)
        {
            ChangeState(stateIndex, true);
        }
    }

    /// <summary>
    /// Keeps the given normalized time instead of resetting it, and notifies both listener sets.
    /// </summary>
    public void SetStateEditor(int stateIndex, float normalizedTime, bool forceReactivate = false)
    {
        m_normalizedTime = normalizedTime;
        if (m_currentState != stateIndex || forceReactivate)
        {
            m_currentState = stateIndex;
            ActivateState(false);
        }
    }

    /// <summary>
    /// A handler calling back into a state change during notification is logged and dropped.
    /// </summary>
    private void ChangeState(int newState, bool isInit, bool forceReactivate = false)
    {
        if (m_isChangingState)
        {
            Debug.LogError("Recursive IslandState.ChangeState is not supported, change skipped.");
            return;
        }

        if (newState != m_currentState || forceReactivate)
        {
            m_currentState = newState;
            m_normalizedTime = 0f;
            ActivateState(isInit);
        }
    }

    private void ActivateState(bool isInit)
    {
        try
        {
            m_isChangingState = true;

            // If a handler throws, the remaining handlers are skipped, but finally still clears
            // the guard so later changes work.
            foreach (var action in m_stateInitOrChanged.CopyTo(ref m_tmpActions))
            {
                action(this);
            }

            if (!isInit)
            {
                foreach (var action in m_stateChanged.CopyTo(ref m_tmpActions))
                {
                    action(this);
                }
            }

            m_tmpActions.Clear();
        }
        finally
        {
            m_isChangingState = false;
        }
    }

    /// <summary>
    /// When the eruption state is missing from the new list, the previous before-eruption state is
    /// kept. Without forcing, the index is set silently and the normalized time is left as it was.
    /// </summary>
    public void SetStates(ArrayReader<IslandState> states, int activeState, bool forceReactivate = true)
    {
        m_states = states.ToArray();
        m_cycleLength = 0f;

        foreach (var state in m_states)
        {
            m_cycleLength += state.LengthSeconds;
        }

        int eruptionIndex = Array.IndexOf(m_states, m_eruptionState);
        if (eruptionIndex >= 0)
        {
            m_beforeEruption = m_states[(eruptionIndex - 1 + m_states.Length) % m_states.Length];
        }

        if (forceReactivate)
        {
            ChangeState(activeState, false, true);
        }
        else
        {
            m_currentState = activeState;
        }
    }

    /// <summary>
    /// Seconds from the start of currentState to the start of targetState, going forwards: with [E
    /// 30, A 60, B 90], A to E is 60 + 90 = 150. It is 0 for the same state and infinity if either
    /// state is unknown.
    /// </summary>
    public float GetDeltaTime(IslandState currentState, IslandState targetState)
    {
        int currentIndex = Array.IndexOf(m_states, currentState);
        int targetIndex = Array.IndexOf(m_states, targetState);

        if (currentIndex < 0 || targetIndex < 0)
        {
            return float.PositiveInfinity;
        }

        float time = 0.0f;

        while (currentIndex != targetIndex)
        {
            time += m_states[currentIndex].LengthSeconds;
            currentIndex = ++currentIndex % m_states.Length;
        }

        return time;
    }

    /// <summary>
    /// The window is [start, end) in seconds from the current state's start. When start is not
    /// below end it wraps around, so start 100 and end 20 match elapsed ≥ 100 or &lt; 20.
    /// </summary>
    public bool IsInRange(IslandState startState, IslandState endState, float startTimeOffset, float endTimeOffset)
    {
        var currentState = CurrentState;
        var normalized = CurrentNormalizedTime;
        var localElapsedTime = currentState.LengthSeconds * normalized;
        var startTime = Current.GetDeltaTime(currentState, startState) + startTimeOffset;
        var endTime = Current.GetDeltaTime(currentState, endState) + endTimeOffset;

        if (startTime < endTime)
        {
            return localElapsedTime >= startTime && localElapsedTime < endTime;
        }
        else
        {
            return localElapsedTime >= startTime || localElapsedTime < endTime;
        }
    }

    /// <summary>
    /// Returns 1 inside the window; before it, progress ramps from 0 to 1 over the last min(gap,
    /// maxLength) seconds. With cycle 180, window 100–150 and maxLength 30, the gap is 130; at
    /// elapsed 85, 15 s remain, giving 1 - 15/30 = 0.5, and at 40 it is 0.
    /// </summary>
    public static float CalculateProgress(IslandState startState, IslandState endState, float startOffset, float endOffset, float maxLength)
    {
        var currentState = CurrentState;
        var normalized = CurrentNormalizedTime;
        var localElapsedTime = currentState.LengthSeconds * normalized;
        var startTime = Current.GetDeltaTime(currentState, startState) + startOffset;
        var endTime = Current.GetDeltaTime(currentState, endState) + endOffset;

        if (startTime < endTime ? 
            localElapsedTime >= startTime && localElapsedTime < endTime :
            localElapsedTime >= startTime || localElapsedTime < endTime)
        {
            return 1f;
        }

        var cycleLength = Current.CycleLength;
        var endLength = startTime < endTime ? cycleLength - (endTime - startTime) : startTime - endTime;
        var timeLeft = startTime >= localElapsedTime ? startTime - localElapsedTime : cycleLength - (localElapsedTime - startTime);

        return 1f - Mathf.Clamp01(timeLeft / Mathf.Min(endLength, maxLength));
    }

    /// <summary>
    /// The time is packed into 16 bits, so the receiver gets it quantized to about 1/65535.
    /// </summary>
    public override bool OnSerialize(NetworkWriter writer, bool initialState)
    {
        writer.WritePackedUInt32((uint)StateIndex);
        writer.WriteUNorm16(NormalizedTime);
        return true;
    }

    /// <summary>
    /// An out-of-range index is ignored but the time is still applied. LoadState is not forced, so
    /// repeated packets for the same state do not notify listeners again.
    /// </summary>
    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        uint currentState = reader.ReadPackedUInt32();
        float normalizedTime = reader.ReadUNorm16();
        if (currentState < (uint)m_states.Length)
        {
            LoadState(m_states[(int)currentState]);
        }
        m_normalizedTime = normalizedTime;
    }

    /// <summary>
    /// The time is set after LoadState because a state change resets it to 0.
    /// </summary>
    void IPersistentBehaviour<DataIsland>.Load(DataIsland data)
    {
        LoadState(data.CurrentState);
        m_normalizedTime = data.NormalizedTime;
    }

    void IPersistentBehaviourBase<DataIsland>.Save(DataIsland data)
    {
        data.NormalizedTime = NormalizedTime;
        data.CurrentState = State;
    }
}
