/*
 * Keeps one shared static stack of active quest requirements. PushRequirements appends a set and
 * returns a token whose Dispose pops back to the count seen when it was created, so disposing an
 * outer token also removes everything pushed after it. CheckRequirements evaluates each stacked
 * requirement tagged with the given group and returns false if any one fails, or true when none
 * match.
 */
using System.Collections.Generic;

public static class QuestRequirements
{
    public struct RequirementsToken : System.IDisposable
    {
        private int m_previousCount;

        public RequirementsToken(ArrayReader<QuestRequirement> requirements)
        {
            m_previousCount = m_requirements.Count;

            foreach (var req in requirements)
                m_requirements.Add(req);
        }

        public void Dispose()
        {
            while (m_requirements.Count > m_previousCount)
                m_requirements.Pop();
        }
    }

    private static List<QuestRequirement> m_requirements = new List<QuestRequirement>(capacity: 8);

    public static RequirementsToken PushRequirements(ArrayReader<QuestRequirement> requirements)
    {
        return new RequirementsToken(requirements);
    }

    public static bool CheckRequirements(Property requirementGroup, QuestPlayerBinding fulfillingPlayer)
    {
        var result = true;

        foreach (var req in m_requirements)
        {
            if (!req.Groups.Contains(requirementGroup))
                continue;

            // Keeps going after a failure so every matching requirement still runs its own check,
            // including any missing-item actions it records.
            if (!req.IsFulfilled(fulfillingPlayer))
                result = false;
        }

        return result;
    }
}
