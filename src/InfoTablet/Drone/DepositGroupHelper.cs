/*
 * Groups deposits that contain ore by ore type, reusing caller-supplied spans so that no
 * allocation is needed. The deposits must be sorted so that deposits of the same ore are adjacent.
 * Only adjacent runs are merged into one group. Each Group addresses a slice of Indices, and each
 * index points back into SortedDeposits.
 */
using System;

public ref struct DepositGroupHelper
{
    public struct Group
    {
        /// <summary>
        /// Start of the group inside Indices. With Count, it converts to the half-open Range
        /// Offset..Offset+Count. For example, Offset 2 and Count 1 gives 2..3.
        /// </summary>
        public ushort Offset;
        public ushort Count;

        public static implicit operator Range(Group group)
        {
            return new Range(group.Offset, group.Offset + group.Count);
        }
    }

    public ArrayReader<DepositLocation> SortedDeposits;
    public Span<Group> Groups;
    public Span<ushort> Indices;

    private DepositGroupHelper(ArrayReader<DepositLocation> sortedDeposits, Span<Group> groups, Span<ushort> indices)
    {
        this.SortedDeposits = sortedDeposits;
        this.Groups = groups;
        this.Indices = indices;
    }

    /// <summary>
    /// The groups and indices spans must hold at least as many entries as there are ore deposits.
    /// Trace for deposits [A, empty, A, B]: the indices are [0, 2, 3] and the groups are {0, 2} and
    /// {2, 1}. The empty deposit is skipped, and the second A extends the first group.
    /// </summary>
    public static DepositGroupHelper Create<T>(ArrayReader<T> sortedDeposits, Span<Group> groups, Span<ushort> indices) where T : DepositLocation
    {
        ushort groupCount = 0;
        ushort indexCount = 0;

        ItemDefinition lastOre = null;
        for (int i = 0; i < sortedDeposits.Count; i++)
        {
            var item = sortedDeposits[i];
            if (item.ContainsOre)
            {
                var ore = item.Ore;
                if (lastOre == ore)
                {
                    groups[groupCount - 1].Count++;
                }
                else
                {
                    lastOre = ore;
                    groupCount++;
                    groups[groupCount - 1] = new Group() { Offset = indexCount, Count = 1 };
                }

                indices[indexCount++] = (ushort)i;
            }
        }

        return new DepositGroupHelper(ArrayReader<DepositLocation>.CreateFrom(sortedDeposits), groups.Slice(0, groupCount), indices.Slice(0, indexCount));
    }

    /// <summary>
    /// Same index list as Create, but without grouping.
    /// </summary>
    public static Span<ushort> CreateSingle<T>(ArrayReader<T> sortedDeposits, Span<ushort> indices) where T : DepositLocation
    {
        ushort indexCount = 0;
        for (int i = 0; i < sortedDeposits.Count; i++)
        {
            if (sortedDeposits[i].ContainsOre)
            {
                indices[indexCount++] = (ushort)i;
            }
        }

        return indices.Slice(0, indexCount);
    }

    /// <summary>
    /// Identifies a group by the ore of its first deposit. It removes the group by moving the last
    /// group into its slot and shrinking Groups, so the order of groups is not kept. The returned
    /// Range indexes Indices, not SortedDeposits.
    /// </summary>
    public bool TryRemoveGroup(ItemDefinition ore, out Range group)
    {
        for (int i = 0; i < Groups.Length; i++)
        {
            group = Groups[i];
            var offset = group.Start.GetOffset(Indices.Length);
            if (SortedDeposits[Indices[offset]].Ore == ore)
            {
                Groups[i] = Groups[Groups.Length - 1];
                Groups = Groups.Slice(0, Groups.Length - 1);
                return true;
            }
        }
        group = default;
        return false;
    }
}
