/*
 * A quest requirement asset, tagged with Property groups, that checks one player binding for
 * fulfillment.
 */
using UnityEngine;

public abstract class QuestRequirement : ScriptableObject
{
    [SerializeField, NotNull] private Property[] m_groups = EmptyArray<Property>.Value;

    public ArrayReader<Property> Groups => m_groups;

    public abstract bool IsFulfilled(QuestPlayerBinding playerBinding);
}
