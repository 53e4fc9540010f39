using System.Collections.Generic;

/// <summary>Orders energy consumers by priority, highest first (they get the energy first).</summary>
public sealed class EnergyConsumerPriorityComparer : IComparer<EnergyConsumer>
{
    public static readonly EnergyConsumerPriorityComparer Instance = new EnergyConsumerPriorityComparer();

    public int Compare(EnergyConsumer x, EnergyConsumer y) => y.Priority.CompareTo(x.Priority);
}
