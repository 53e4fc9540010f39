/*
 * Controls a deployable structure on a networked island. It attaches the structure to a
 * StructureLocation, asks its StructureAnimation to open or close, and sets its Packable modules
 * to match each animation state. On the server, Start spawns the object and deploys it if the
 * animation is still in its initial state. Update packs it once the island's time to eruption
 * drops to the animation's exit duration, and island state changes redeploy it outside the
 * eruption phases. The location travels only in the initial network state and is saved as a scene
 * reference. PackAndDestroy sets a leaving flag so that reaching Closed destroys the object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Serialized state: Based on the animation state
/// Serialized state: Location->spawn animation->animation state - Server --
/// Serialized seed: Animation future randomization / events--------------- Shared
/// </summary>
public class Structure : NetworkBehaviour, IPersistentBehaviour<DataStructure>
{
    [SerializeField] private TargetTags m_tags;
    [NotNull, SerializeField] private StructureAnimation m_animation;
    [NotNull, SerializeField] private AggregateDeath m_aggregateDeath;
    /// <summary>
    /// Health parts that must all be dead, together with the aggregate death, before the structure
    /// counts as fully dead; ShutdownStructure sets each one's level to zero.
    /// </summary>
    [NotNull, SerializeField] private List<Health> m_parts;
    /// <summary>
    /// Defaults to an empty array so the module loops run without error when none are assigned.
    /// </summary>
    [SerializeField, ValidateChildComponents] private Packable[] m_modules = EmptyArray<Packable>.Value;
    [NotNull, SerializeField] private Transform m_deadModulesParent;
    [SerializeField] private StandaloneCrewBrain m_standaloneCrewBrain;


    /// <summary>
    /// Kept in step with location.Structure by SetLocation and ReleaseLocation, so each location
    /// points back to the structure occupying it.
    /// </summary>
    private StructureLocation m_location;
    /// <summary>
    /// Holds one delegate instance, created in Awake, that is both added to and removed from the
    /// static Island.StateChanged event.
    /// </summary>
    private Action<Island> m_islandStateChanged;
    /// <summary>
    /// Set by PackAndDestroy and restored on load; while true, reaching the Closed state destroys
    /// the object.
    /// </summary>
    private bool m_leaving;

    public TargetTags Tags => m_tags;
    public StructureAnimation Animation => m_animation;
    public ArrayReader<Packable> Modules => m_modules;
    public StandaloneCrewBrain StandaloneCrewBrain => m_standaloneCrewBrain;

    // Implementation

    [Display] public StructureLocation Location => m_location;
    public bool MainPartDead => m_aggregateDeath.IsDead;

    // Messages

    private void Awake()
    {
        m_islandStateChanged = OnIslandStateChanged;

    }

    private void OnEnable()
    {
        m_animation.StateChanged += OnStateChanged;
        Island.StateChanged += m_islandStateChanged;
    }

    private void OnDisable()
    {
        m_animation.StateChanged -= OnStateChanged;
        // The island event is static, so it must be unsubscribed here or a disabled structure
        // would keep receiving island changes.
        Island.StateChanged -= m_islandStateChanged;

        // Frees the location for another structure, but only if the location still points to this
        // one.
        ReleaseLocation();
    }

    private void Start()
    {
        if (NetworkServer.active)
        {
            NetworkServer.Spawn(netIdentity);

            // Deploys only when the animation has not started, so an animation state already set
            // before Start is left alone.
            if (m_animation.CurrentState == StructureState.InitialState)
                Deploy();
        }
    }

    private void Update()
    {
        // A structure whose main part is dead is never packed by the eruption timer.
        if (MainPartDead)
            return;

        // Example: TimeToEruption 10 and ExitDuration 12 give -2, which is ≤ 0, so an open
        // structure packs. The FinalState check stops Pack being repeated every frame once closing
        // has been requested.
        if (Island.Current.TimeToEruption - m_animation.ExitDuration <= 0f && m_animation.CurrentState == StructureState.Opened &&
            m_animation.FinalState != StructureState.Closed)
        {
            Pack();
        }
    }

    // NetworkBehaviour

    public override bool OnSerialize(NetworkWriter writer, bool initialState)
    {
        // Later delta updates write nothing but still return true.
        if (initialState)
        {
            // Strictly only needed for initial state
            writer.WriteGuid(m_location == null ? GUID.Empty : m_location.SceneId.Id);
        }

        return true;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        // The receiver attaches only when the id resolves to an object that has a
        // StructureLocation.
        if (initialState && SceneObjectRuntimeIds.Get(reader.ReadGuid()).TryGetComponentSafe(out StructureLocation location))
        {
            // Same rationale as with Equipment
            SetLocation(location);
        }
    }

    // Methods

    [Button(ButtonFlags.CallInPlayMode)]
    public void Deploy()
    {
        // When no location is set yet, the StructureLocation on the parent transform is used.
        if (m_location == null && transform.parent.TryGetComponent(out StructureLocation location))
            SetLocation(location);

        // Opening is requested only once a location exists.
        if (m_location != null)
            m_animation.SetOpen(true);

        if (m_standaloneCrewBrain != null)
        {
            // When deployed in the world the positions of the scrambling locations are correct
            if (m_location != null)
                SetStandaloneCrewSpawnPoints();
            m_standaloneCrewBrain.enabled = true;
        }
    }

    [Button(ButtonFlags.CallInPlayMode)]
    public void Pack()
    {
        // A dead main part is not asked to close, but its crew is still disabled and sent to
        // despawn.
        if (!m_aggregateDeath.IsDead)
            m_animation.SetOpen(false);

        if (m_standaloneCrewBrain != null)
        {
            m_standaloneCrewBrain.enabled = false;
            m_standaloneCrewBrain.SetNewState(StandaloneCrewBrain.State.Despawning);
        }
    }

    [Button(ButtonFlags.CallInPlayMode)]
    public void PackAndDestroy()
    {
        // Unlike Pack, this closes even when dead. The leaving flag then makes OnStateChanged
        // destroy the object once Closed is reached.
        m_animation.SetOpen(false);
        m_leaving = true;
        if (m_standaloneCrewBrain != null)
        {
            m_standaloneCrewBrain.enabled = false;
            m_standaloneCrewBrain.SetNewState(StandaloneCrewBrain.State.Destroying);
        }
    }

    public void SetLocation(StructureLocation location)
    {
        // Releases the previous location first, so that location no longer refers to this
        // structure.
        ReleaseLocation();

        // Copies the local transform to world transform
        transform.SetPositionAndRotation(location.transform.position, location.transform.rotation);
        // Parenting after matching the world pose leaves the structure at zero offset relative to
        // the location.
        transform.parent = location.transform;

        location.Structure = this;
        m_location = location;
    }

    public void ReparentModules()
    {
        foreach (var module in m_modules)
        {
            module.transform.parent = m_deadModulesParent;
        }
    }

    public void CheckDeathState()
    {
        // Dead only when the aggregate death and every part are dead.
        if (IsFullyDead())
            m_animation.SetDead();
    }

    private void SetStandaloneCrewSpawnPoints()
    {
        foreach (var crew in m_standaloneCrewBrain.StandaloneCrews)
        {
            crew.Locations = m_location.AgentSpawnLocations;
        }
    }

    /// <summary>
    /// The double argument is the playback time within the current clip; it is not used here.
    /// </summary>
    private void OnStateChanged(StructureState state, double a)
    {
        UpdateModules(state);

        // Destruction waits for the close animation to reach Closed.
        if (state == StructureState.Closed && m_leaving)
            DestroyStructure();
    }

    private void OnIslandStateChanged(Island obj)
    {
        // Redeploys once the island is outside both eruption states, unless the animation is
        // already open.
        if(obj.State != obj.EruptionState
            && obj.State != obj.BeforeEruptionState
            && m_animation.CurrentState != StructureState.Opened)
        {
            Deploy();
        }
    }

    private void UpdateModules(StructureState state)
    {
        // Opened puts the modules on StandBy with a transition and Closing closes them animated.
        // InitialState, Opening, Closed, Dead and any other state snap the modules closed
        // instantly.
        switch (state)
        {
            case StructureState.Opened:
                SetModulesState(PackableState.StandBy, false);
                break;
            case StructureState.Closing:
                SetModulesState(PackableState.Closed, false);
                break;
            case StructureState.InitialState:
            default:
                SetModulesState(PackableState.Closed, true);
                break;
        }
    }

    private void SetModulesState(PackableState newState, bool instant)
    {
        foreach (var module in m_modules)
        {
            module.SetTargetState(newState, instant);
        }
    }

    private void ReleaseLocation()
    {
        // Checks ownership so that releasing does not unhook a different structure that has since
        // taken the location.
        if (m_location != null && m_location.Structure == this)
        {
            m_location.Structure = null;
            m_location = null;
        }
    }

    private bool IsFullyDead()
    {
        // Example: aggregate dead and three parts with one still alive returns false.
        if (m_aggregateDeath.IsDead)
        {
            foreach (var part in m_parts)
            {
                if (!part.IsDead)
                    return false;
            }

            return true;
        }

        return false;
    }

    public void ShutdownStructure()
    {
        if (!m_aggregateDeath.IsDead)
        {
            // Zeroes only the children not already dead, and only while the aggregate is alive;
            // every part in m_parts is zeroed regardless.
            for (int i = 0; i < m_aggregateDeath.Children.Count; i++)
            {
                if (!m_aggregateDeath.Children[i].IsDead)
                    m_aggregateDeath.Children[i].Level = 0;
            }
        }

        foreach (var part in m_parts)
        {
            part.Level = 0;
        }
    }

    private void DestroyStructure()
    {
        // Release comes before Destroy so the location is free immediately.
        ReleaseLocation();
        Destroy(gameObject);
    }

    // IPersistentBehaviour

    void IPersistentBehaviourBase<DataStructure>.Save(DataStructure data)
    {
        // An unplaced structure saves a default reference.
        data.Location = m_location == null ? default(ObjectReference) : ObjectReference.SceneReference(m_location.SceneId);
        data.Leaving = m_leaving;
    }

    void IPersistentBehaviour<DataStructure>.Load(DataStructure data)
    {
        m_leaving = data.Leaving;
        // If the saved reference does not resolve to a StructureLocation, the loaded structure is
        // destroyed.
        if (data.Location.TryLoadReference(out StructureLocation location))
            SetLocation(location);
        else
            DestroyStructure();
    }
}
