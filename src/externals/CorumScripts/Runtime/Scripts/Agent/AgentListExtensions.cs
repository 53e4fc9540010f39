/*
 * Extension helpers for agent lists: reserving capacity, compacting out null or dead entries in
 * place, and converting to and from saved object references.
 */
using System;

public static class AgentListExtensions
{
    public static void EnsureSpace(this ref ArrayList<Agent> agentList, int requiredSpace)
    {
        ArrayHelper.EnsureCapacity(ref agentList.Data, agentList.Count + requiredSpace);
    }

    /// <summary>
    /// Compacts in place and keeps the order, e.g. [A, dead, B] becomes [A, B], and one entry is
    /// removed from index 2.
    /// </summary>
    public static void RemoveDead(this ref ArrayList<Agent> agentList)
    {
        int index = 0;
        for (int agentIt = 0; agentIt < agentList.Count; agentIt++)
        {
            var agent = agentList[agentIt];
            if (agent == null || agent.Health.IsDead)
                continue;
            
            if (agentIt != index)
            {
                agentList[index] = agent;
            }

            index++;
        }

        int removedAmount = agentList.Count - index;
        if (removedAmount > 0)
        {
            agentList.RemoveAt(index, removedAmount);
        }
    }

    public static ObjectReference[] Save(this ref ArrayList<Agent> agentList)
    {
        // Prunes first so every saved reference points at a live agent.
        agentList.RemoveDead();
        var references = new ObjectReference[agentList.Count];
        for (int agentIt = 0; agentIt < agentList.Count; agentIt++)
            references[agentIt] = agentList[agentIt].SaveReference();
        return references;
    }

    /// <summary>
    /// Appends to the existing contents. References that fail to load are skipped.
    /// </summary>
    public static void Load(this ref ArrayList<Agent> agentList, ReadOnlySpan<ObjectReference> agents)
    {
        foreach (var reference in agents)
        {
            if (reference.TryLoadReference(out Agent agent))
                agentList.Add(agent);
        }
    }
}
