/*
 * Keeps one agent list per group of the crew definition and works out how far each group falls
 * short of its target size. SpawnReinforcements prunes dead agents and fills one GroupInfo per
 * group. It then passes the total shortfall, capped by the global agent limit, to the subclass's
 * SpawnAgents. After Unity deserialization the group lists are rebuilt empty, LateLoad fills them
 * from saved data, and PostLoad then initializes each group's agents and sets a leader. m_groups
 * runs parallel to the definition's Groups array and uses the same indexes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core;
using Core.Editor;
using JetBrains.Annotations;
using UnityEngine;
using static UnityEngine.Mathf;
using static Core.ArrayExtensions;
using static GameSettingsExtensions;
using static CrewExtensions;
using static DevSettings;

/// <summary>
/// Base class for giving and receiving missions 
/// </summary>
/// <remarks>
/// Contains a list of agents that is generated from a <see cref="CrewDefinition"/>. Children of this class are in
/// charge of spawning these agents and defending the location in their own way.
/// </remarks>
public abstract class CrewBase : MonoBehaviour, ISerializationCallbackReceiver,
    IPersistentBehaviourLateLoad<DataCrew>, IPersistentBehaviourPostLoad, IDataProvider
{
    [NotNull][SerializeField] protected CrewDefinition m_definition;
    [NotNull][SerializeField] protected MissionReference m_missionReference;
    [SerializeField] protected float m_formationSpacing = 5;
    
    /// <summary>
    /// Starts as an empty array so that CrewCount and the group loops work before InitializeGroups
    /// has run.
    /// </summary>
    protected ArrayList<Agent>[] m_groups = EmptyArray<ArrayList<Agent>>.Value;
    
    [DisplayPlay(Tooltip = "Group size multipliers: defense, attack, work")]
    protected Vector3 GroupSizeMultipliersRaw => new(GameSettings.Current.DefenseGroupSize, GameSettings.Current.AttackGroupSize, GameSettings.Current.WorkGroupSize);
    
    [DisplayPlay(Tooltip = "Group size multipliers: defense, attack, work\r\n" +
        "Active player count taken into account")]
    protected Vector3 GroupSizeMultipliersEffective => GroupSizeMultipliersRaw * GroupPlayerScaling;

    [DisplayPlay(Tooltip = "Group size multiplier based on current player count")]
    protected float GroupPlayerScaling => GameSettings.Current.GetGroupSizeMultiplier(ExtraPlayerCount);

    [DisplayPlay]
    public int CrewCount
    {
        get
        {
            int sum = 0;
            foreach (ArrayList<Agent> list in m_groups) sum += list.Count;
            return sum;
        }
    }
    public CrewGroupReader Groups => new(m_definition.Groups, m_groups);
    public MissionReference MissionReference => m_missionReference;
    public CrewContext Context => new(this, m_missionReference.Mission);

    [DisplayPlay]
    private Dictionary<Agent, string> DebugGroups => Enumerable.Range(0, m_groups.Length)
        .SelectMany(i => m_groups[i].Select(a => new KeyValuePair<Agent, string>(a, m_definition.Groups[i].GroupType.name)))
        .ToDictionary(a => a.Key, a => a.Value);

    public void SpawnReinforcements()
    {
        if (DevSettings.Instance.DisableAgentSpawner) return;

        // Holds one entry per group at the same index as m_groups, and lives only for this call.
        Span<GroupInfo> reinforcements = stackalloc GroupInfo[m_groups.Length];
        int totalRemainingSize = CalculateReinforcements(reinforcements);
        if (totalRemainingSize > 0)
            SpawnAgents(reinforcements, totalRemainingSize);
    }
    
    /// <summary>
    /// Implement this method in your own CrewBase component
    /// </summary>
    protected abstract void SpawnAgents(Span<GroupInfo> reinforcements, int maxAgentCount);

    protected int CalculateReinforcements(Span<GroupInfo> reinforcements)
    {
        int totalReinforcementCount = 0;
        for (int i = 0; i < m_groups.Length; i++)
        {
            // Taken by ref so that RemoveDead works on the element stored in the array.
            ref var groupList = ref m_groups[i];
            ref var reinforcement = ref reinforcements[i];
            groupList.RemoveDead();
            reinforcement.AgentCount = groupList.Count;
            reinforcement.GroupSize = m_definition.Groups[i].CalculateGroupSize(Context);
            // Clamped at zero, e.g. a target of 4 with 6 living agents gives 0 rather than -2, so
            // a surplus in one group never offsets a shortfall in another.
            reinforcement.Reinforcement = Max(0, reinforcement.GroupSize - reinforcement.AgentCount);
            totalReinforcementCount += reinforcement.Reinforcement;
        }
        // Caps the total at the free global capacity, e.g. shortfalls of 7 with MaxCount 100 and
        // TotalCount 97 return 3. A result of zero or less makes SpawnReinforcements skip
        // spawning.
        return Min(totalReinforcementCount, Agent.MaxCount - Agent.TotalCount);
    }

    protected virtual void OnAgentsSpawn(ReadOnlySpan<Agent> agents)
    {
        agents.SetLeader(m_formationSpacing);
    }

    protected void InitializeGroups(CrewDefinition definition)
    {
        m_definition = definition;
        if (m_definition != null && m_definition.Groups.Length > 0)
        {
            // Every slot is set to an empty list, so later loops never meet a null group.
            m_groups = new ArrayList<Agent>[m_definition.Groups.Length];
            for (int i = 0; i < m_groups.Length; i++) m_groups[i] = ArrayList<Agent>.Empty;
        }
        else
        {
            m_groups = EmptyArray<ArrayList<Agent>>.Value;
        }
    }

    void ISerializationCallbackReceiver.OnBeforeSerialize()
    {
    }

    void ISerializationCallbackReceiver.OnAfterDeserialize()
    {
        // m_groups is not a serialized field, so it is rebuilt here to match the deserialized
        // definition.
        InitializeGroups(m_definition);
    }

    void IPersistentBehaviourBase<DataCrew>.Save(DataCrew data)
    {
        data.Groups = m_groups.Select((ArrayList<Agent> s) => s.Save());
    }

    void IPersistentBehaviourLateLoad<DataCrew>.LateLoad(DataCrew data)
    {
        int groupsInData = data.Groups.OrEmpty().Length;
        // Saved data and the definition may have different group counts; only indexes present in
        // both are loaded.
        int groupsCount = Min(groupsInData, m_groups.Length);

        // Load groups that already exist in prefab
        for (int i = 0; i < groupsCount; ++i)
        {
            m_groups[i].Load(data.Groups[i]);
        }
        // Destroy agents belonging to groups that don't exist in prefab (variable removed)
        for (int i = groupsCount; i < groupsInData; ++i)
        {
            // Saved groups beyond the definition's count have no list to join, e.g. 3 saved groups
            // and 2 defined ones mean the agents of saved group 2 are destroyed.
            foreach (var r in data.Groups[i])
            {
                if (r.TryLoadReference(out Agent agent))
                {
                    Destroy(agent.gameObject);
                }
            }
        }
    }

    void IPersistentBehaviourPostLoad.PostLoad()
    {
        // Runs after LateLoad has filled the lists, so it initializes and arranges the loaded
        // agents with the current context.
        foreach (var group in Groups)
        {
            group.Definition.GroupType.InitializeAgents(group.Agents, Context);
            OnAgentsSpawn(group.Agents);
        }
    }

    /// <summary>
    /// Per-group snapshot from CalculateReinforcements holding living agents, target size and the
    /// non-negative shortfall.
    /// </summary>
    public struct GroupInfo
    {
        public int AgentCount;
        public int GroupSize;
        public int Reinforcement;
    }
}
