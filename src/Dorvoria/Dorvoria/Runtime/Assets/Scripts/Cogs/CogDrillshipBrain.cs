/*
 * Runs an AI drillship on the server. A target state is set through Surface, Hide and
 * LeaveAndDespawn, and a timed tick loop and train-state callbacks use it to decide when crews
 * reinforce, when they load up, and when the train leaves. OnEnable rolls random exit and
 * crew-return durations and, only while NetworkServer is active, subscribes to train and island
 * events and starts the BrainUpdate coroutine, which ticks about once a second. Departure comes
 * either when m_departureCommandTime plus the crew-return duration is reached, or when ExitTime
 * (time to eruption minus exit duration) runs out. A player on board holds the train back. Only
 * the target state and command time go through the save interfaces.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

public class CogDrillshipBrain : MonoBehaviour, IPersistentBehaviour<DataCogDrillshipBrain>, IPersistentSaveCondition, IPersistentBehaviourPostLoad
{
    public enum State
    {
        OnSurface,
        Hiding,
        Despawned,
    }

    [SerializeField, ValidateComponents]
    private DrillshipCrew[] m_crew = EmptyArray<DrillshipCrew>.Value;

    [NotNull, SerializeField]
    private Train m_train;

    [NotNull, SerializeField]
    private TrainWagons m_wagons;

    [NotNull, SerializeField]
    private MissionReference m_missionReference;

    [NotNull, SerializeField]
    private CogDrillshipBrainDebug m_debug;

    [SerializeField, Tooltip("Time before eruption when drillship starts exit sequence")]
    private Vector2 m_exitTimeRange = new Vector2(35f, 45f);

    [SerializeField, Tooltip("Time for crew to return before exit sequence")]
    private Vector2 m_crewReturnTime = new Vector2(80f, 120f);

    [SerializeField, Tooltip("Exit delay when player is on board")]
    private float m_playerOnBoardDelay = 30f;
    
    [SerializeField, Tooltip("Time before the exit time in which the drillship will no longer surface (This + ExitTime  < TimeToEruption => no surfacing)")]
    private float m_minimalTimeToSurface = 60f;

    /// <summary>
    /// Seconds before eruption at which the forced exit happens, rolled from m_exitTimeRange on
    /// each enable.
    /// </summary>
    private float m_exitDuration;
    private float m_callCrewDuration;
    /// <summary>
    /// Time.time at which a player was last seen aboard. The large negative start value makes the
    /// m_playerOnBoardDelay check in LeaveWithoutPlayer pass until a player has boarded, e.g. 5 -
    /// (-10000) &gt; 30.
    /// </summary>
    private float m_playerOnBoardTime = -10000f;

    private State m_targetState;
    /// <summary>
    /// Set by Hide or LeaveAndDespawn. While it stays at GameTime.MaxValue, no departure command
    /// has been given yet.
    /// </summary>
    private GameTime m_departureCommandTime = GameTime.MaxValue;

    /// <summary>
    /// Cached in Awake so OnEnable and OnDisable add and remove the same delegate instances.
    /// </summary>
    private Action<Island> m_islandStateChanged;
    private Action m_onTrainStateChanged;

    public float ExitDuration => m_exitDuration;
    public float CallCrewDuration => m_callCrewDuration;
    public ArrayReader<DrillshipCrew> Crew => m_crew;

    [Display(65)]
    public State TargetState => m_targetState;
    public Vector2 ExitTimeRange => m_exitTimeRange;

    [Display(68)]
    public float ExitTime => Island.Current.TimeToEruption - m_exitDuration;
    
    public float TimeForDeparture => m_departureCommandTime.Value + m_callCrewDuration;

    public float TimeUntilDeparture
    {
        get
        {
            // Returns -1 once the deadline has passed, rather than a negative remainder.
            if (TimeForDeparture <= GameTime.Now.Value)
                return -1f;
            return TimeForDeparture - GameTime.Now.Value;
        }
    }

    public Train Train => m_train;
    public MissionReference MissionReference => m_missionReference;
    public bool IsAiOwned => m_wagons.Crew.IsAiOwned;

    private void Awake()
    {
        m_islandStateChanged = OnIslandStateChanged;
        m_onTrainStateChanged = OnTrainStateChanged;
    }

    private void OnEnable()
    {
        if (NetworkServer.active)
        {
            m_train.TrainStateChanged += m_onTrainStateChanged;
            Island.StateChanged += m_islandStateChanged;
            
            // Re-rolled on every enable, so a re-enabled drillship gets new timings.
            m_exitDuration = UnityEngine.Random.Range(m_exitTimeRange.x, m_exitTimeRange.y);
            m_callCrewDuration = UnityEngine.Random.Range(m_crewReturnTime.x, m_crewReturnTime.y);

            StartCoroutine(BrainUpdate());
            // Runs the island check once right away, so a brain enabled mid-island can surface
            // without waiting for the next island state change.
            OnIslandStateChanged(Island.Current);
        }
    }

    private void OnDisable()
    {
        StopAllCoroutines();
        m_train.TrainStateChanged -= m_onTrainStateChanged;
        Island.StateChanged -= m_islandStateChanged;
    }

    /// <summary>
    /// Has an effect only for AI-owned drillships. It starts the crew-return countdown from now,
    /// and OnTrainStateChanged deactivates the train when it reaches Travel.
    /// </summary>
    public void Hide()
    {
        if (IsAiOwned)
        {
            m_targetState = State.Hiding;
            m_departureCommandTime = GameTime.Now;
        }
    }

    public void LeaveAndDespawn()
    {
        if (IsAiOwned)
        {
            // The command time is set only on the first call, so repeated calls do not push back
            // the departure deadline.
            if (m_targetState != State.Despawned)
            {
                m_targetState = State.Despawned;
                m_departureCommandTime = GameTime.Now;
            }

            // A train that is inactive or below ground is destroyed at once. A surfaced one is
            // destroyed by OnTrainStateChanged when it reaches Travel.
            if (m_train.gameObject.activeInHierarchy == false || m_train.IsOnSurface == false)
            {
                // Undo instantiate
                Destroy(m_train.gameObject);
            }
        }
    }

    public void Surface()
    {
        if (IsAiOwned)
        {
            m_targetState = State.OnSurface;
            if (base.gameObject.activeSelf == false)
                base.gameObject.SetActive(true);

            // Too little time remains when ExitTime minus m_minimalTimeToSurface drops below zero,
            // e.g. a 50 s exit time against a 60 s minimum.
            if (Island.CurrentState == Island.Current.EruptionState || ExitTime - m_minimalTimeToSurface < 0f)
            {
                m_train.EmergencyExit();
                return;
            }

            if (m_train.IsOnSurface)
            {
                // The train is already on the surface - Stay and Defend!
                m_train.SetTarget(m_train.Location);
                return;
            }

            // Only do site selection if we're spawning in right now.
            ChooseSiteAndSurface();
        }
    }

    private IEnumerator BrainUpdate()
    {
        // The wait is rolled once per coroutine start, and that one WaitForSeconds is reused for
        // every loop.
        var waitPeriod = new WaitForSeconds(UnityEngine.Random.Range(1f, 1.2f));
        while (true)
        {
            yield return waitPeriod;

            m_debug.enabled = DevSettings.Instance.DebugAI;
            Tick();
        }
    }

    private void Tick()
    {
        // Does nothing until the train has finished deploying.
        if (m_train.State == TrainState.Deploy && m_train.HasFinished)
        {
            float exitTime = ExitTime;
            // E.g. with a 90 s crew-return duration, an ExitTime of 100 keeps spawning
            // reinforcements, while at 85 the crews start loading.
            if (exitTime > m_callCrewDuration && m_targetState == State.OnSurface)
            {
                SpawnReinforcements();
                return;
            }

            // LoadCrew is evaluated first, so crews are told to load on every such tick even when
            // the timers alone would already trigger leaving.
            if (LoadCrew() || exitTime <= 0f || GameTime.Now.Value >= TimeForDeparture)
            {
                LeaveWithoutPlayer();
            }
        }
    }

    private void SpawnReinforcements()
    {
        foreach (var crew in m_crew)
        {
            crew.SpawnReinforcements();
        }
    }

    /// <summary>
    /// Ask crew groups to load onto the drillship.
    /// </summary>
    /// <returns>Did all crew groups load?</returns>
    private bool LoadCrew()
    {
        // Starts true, so an empty crew array counts as fully loaded. The &= keeps calling every
        // crew even after one reports false.
        bool crewLoaded = true;
        foreach (var crew in m_crew)
        {
            // Passes whether the drillship is despawning.
            crewLoaded &= crew.LoadCrew(m_targetState == State.Despawned);
        }

        return crewLoaded;
    }

    private void LeaveWithoutPlayer()
    {
        // With no player aboard, the emergency exit waits until m_playerOnBoardDelay has passed
        // since a player was last seen. With a player inside, the train is held or brought back up
        // instead.
        bool playerInside = m_wagons.HasPlayerInside();
        if (playerInside == false)
        {
            if (Time.time - m_playerOnBoardTime > m_playerOnBoardDelay)
            {
                m_train.EmergencyExit();
            }

            return;
        }

        if (m_train.HasFinished == false)
        {
            // The train is still animating. Keep waiting until it has finished.
            return;
        }

        // Refreshes the timestamp on every tick with a player inside, so the delay counts from
        // when they leave.
        m_playerOnBoardTime = Time.time;
        var state = m_train.State;
        if (state == TrainState.Pack)
        {
            // The drillship is packing up it's stuff, but the player is standing there...
            m_train.SetTarget(m_train.Location);
            return;
        }

        bool shouldDeploy = state == TrainState.Underground || state == TrainState.Travel;
        if (shouldDeploy)
        {
            // Hop out of the ground!
            m_train.Teleport(TrainState.Deploy, false);
        }
    }

    /// <summary>
    /// Keeps or brings back a train that a player is riding, finishes Hide or LeaveAndDespawn once
    /// the train reaches Travel, and then shows onboard agents only in Deploy and Pack.
    /// </summary>
    private void OnTrainStateChanged()
    {
        switch (m_train.State)
        {
            case TrainState.Underground:
                if (m_wagons.HasPlayerInside())
                {
                    m_train.SetTarget(m_train.Location);
                    m_train.Teleport(TrainState.Deploy, false);
                }

                break;
            case TrainState.Pack:
                if (m_wagons.HasPlayerInside())
                {
                    m_train.SetTarget(m_train.Location);
                }

                break;
            case TrainState.Travel:
                if (m_targetState == State.Despawned)
                {
                    // Undo instantiate
                    Destroy(m_train.gameObject);
                }
                else if (m_targetState == State.Hiding)
                {
                    m_train.gameObject.SetActive(false);
                }
                break;
        }

        ActivateOnboardCrew(m_train.State == TrainState.Deploy || m_train.State == TrainState.Pack);
    }

    /// <summary>
    /// Dead agents are pruned first. Agents inside a wagon are toggled. When hidden they are
    /// parented to that wagon's interior so they move with it, and when shown they are unparented
    /// to the scene root.
    /// </summary>
    private void ActivateOnboardCrew(bool active)
    {
        foreach (var crew in m_crew)
        {
            foreach (var group in crew.Groups)
            {
                group.AgentList.RemoveDead();
                foreach (var agent in group.Agents)
                {
                    if (m_wagons.Contains(agent.transform.position, out var wagon))
                    {
                        agent.gameObject.SetActive(active);

                        Transform transform = active ? null : wagon.Interior.transform;
                        agent.transform.SetParent(transform);
                    }
                }
            }
        }
    }

    private void OnIslandStateChanged(Island island)
    {
        // Resurfaces only when the target is OnSurface, the island is not erupting, the train is
        // not on the surface, and more than m_minimalTimeToSurface remains before the exit time.
        bool canRespawn = island.State != island.EruptionState && m_train.IsOnSurface == false;
        bool limitReached = ExitTime - m_minimalTimeToSurface <= 0f;
        if (canRespawn && m_targetState == State.OnSurface && limitReached == false)
        {
            ChooseSiteAndSurface();
        }
    }

    private void ChooseSiteAndSurface()
    {
        // The current location is reused when it is unoccupied or already held by this train.
        if (m_train.Location != null && (m_train.Location.Train == null || m_train.Location.Train == m_train))
        {
            // Staying at the same spot!
            m_train.Teleport(m_train.Location, TrainState.Surface, false);
            return;
        }

        // Otherwise LandingSite.FindFree picks a site from the train's travel position and level.
        var site = LandingSite.FindFree(m_train.gameObject, m_train.TravelPosition, m_train.TravelLevel);
        m_train.Teleport(site, TrainState.Surface, false);
    }

    #region Serialization

    void IPersistentBehaviour<DataCogDrillshipBrain>.Load(DataCogDrillshipBrain data)
    {
        // The exit and crew-return durations are not saved; OnEnable rolls them.
        m_targetState = data.State;
        m_departureCommandTime = data.DepartureCommandTime;
    }

    void IPersistentBehaviourBase<DataCogDrillshipBrain>.Save(DataCogDrillshipBrain data)
    {
        data.State = m_targetState;
        data.DepartureCommandTime = m_departureCommandTime;
    }

    /// <summary>
    /// On the server, re-runs the surfacing check with the loaded target state. For trains at the
    /// surface, underground or travelling, it resyncs wagon positions and hides onboard agents.
    /// </summary>
    void IPersistentBehaviourPostLoad.PostLoad()
    {
        if (NetworkServer.active)
        {
            if (isActiveAndEnabled)
            {
                OnIslandStateChanged(Island.Current);
            }

            if (enabled)
            {
                // Post-Load refresh for wagon cores that may not have been constructed yet if Brain is first.
                TrainState state = m_train.State;
                if (state is TrainState.Surface or TrainState.Underground or TrainState.Travel)
                {
                    m_train.Wagons.RefreshPosition();
                    ActivateOnboardCrew(false);
                }
            }
        }
    }
    /// <summary>
    /// Saved only while the drillship is hiding or despawning.
    /// </summary>
    bool IPersistentSaveCondition.ShouldSave() => m_targetState != State.OnSurface;
    #endregion
}
