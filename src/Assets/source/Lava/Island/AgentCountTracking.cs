/*
 * Tracks live agents per spawn type against a configured maximum. Lookups go through TryGetInfo,
 * and capacity checks prune destroyed or dead agents from each set.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AgentCountTracking : MonoBehaviour
{
    [SerializeField]
    private AgentInfo[] m_agentLimits = EmptyArray<AgentInfo>.Value;

    public ArrayReader<AgentInfo> AgentLimits => m_agentLimits;

    [DisplayPlay]
    protected DictionaryEnumerable<SpawnType, int> AgentCounts => m_agentLimits
        .Select(s => new KeyValuePair<SpawnType, int>(s.SpawnType, s.Agents.Count))
        .ToDictionaryEnumerable();

    [DisplayPlay]
    protected IEnumerable<Agent> Agents => m_agentLimits.SelectMany(s => s.Agents);

    public bool TryGetInfo(SpawnType spawnType, out AgentInfo info)
    {
        foreach (var limit in m_agentLimits)
        {
            if (limit.SpawnType == spawnType)
            {
                info = limit;
                return true;
            }
        }

        info = null;
        return false;
    }

    [System.Serializable]
    public class AgentInfo
    {
        public SpawnType SpawnType;
        public int MaxCount;

        /// <summary>
        /// Runtime only and never serialized; the HashSet ignores adding the same agent twice.
        /// </summary>
        [System.NonSerialized]
        public HashSet<Agent> Agents = new HashSet<Agent>(4);

        /// <summary>
        /// Under the limit it returns true at once. Otherwise it prunes and reports space only if
        /// something was removed: MaxCount 3 with 3 agents, 1 of them dead, gives true.
        /// </summary>
        public bool HasSpace
        {
            get
            {
                if (Agents.Count < MaxCount)
                {
                    return true;
                }

                int removedCount = Agents.RemoveWhere(s => !s || s.Health.IsDead);
                return removedCount > 0;
            }
        }

        public int GetSpace()
        {
            _ = Agents.RemoveWhere(s => !s || s.Health.IsDead);
            // Clamped at zero because Add does not enforce MaxCount, so the count can exceed it.
            return System.Math.Max(MaxCount - Agents.Count, 0);
        }

        public void Add(ArraySlice<Agent> agents)
        {
            foreach (var agent in agents)
            {
                Agents.Add(agent);
            }
        }
    }
}
