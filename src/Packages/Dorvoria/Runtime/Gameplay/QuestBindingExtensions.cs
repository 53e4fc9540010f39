/*
 * Finds other players who can help with a quest step and packs up to three of them into a
 * TaskActionPlayers value. Candidates come from QuestPlayerBinding.Players and are filtered by a
 * predicate, optionally sorted, and then cut to the first three. The item helpers sort nearest
 * first, by squared distance to the quest context's player. A shared static list collects the
 * candidates during each call.
 */
using System;
using System.Collections.Generic;
using static CollectionExtensions;

public static class QuestBindingExtensions
{
    public static readonly IComparer<QuestPlayerBinding> DistanceComparer = new PlayerDistanceComparer();

    private class PlayerDistanceComparer : IComparer<QuestPlayerBinding>
    {
        public int Compare(QuestPlayerBinding x, QuestPlayerBinding y)
        {
            // Squared distances keep the same ordering as real distances without a square root.
            // Smaller values sort first, so the nearest players come first.
            var distX = (x.transform.position - QuestActions.Context.Player.transform.position).sqrMagnitude;
            var distY = (y.transform.position - QuestActions.Context.Player.transform.position).sqrMagnitude;
            return distX.CompareTo(distY);
        }
    }

    public static bool IsForOthers(this QuestPlayerBinding player, ItemDefinition item, out TaskActionPlayers players)
    {
        return player.IsForOthers(new InventoryItem(item, 1), out players);
    }

    public static bool IsForOthers(this QuestPlayerBinding player, InventoryItem item, out TaskActionPlayers players)
    {
        // A player who holds at least one of the item with matching stats needs no help, so no
        // other players are looked up.
        if (player.Inventory.Contains(item.Item, item.Stats, 1))
        {
            players = default;
            return false;
        }
        return player.TryFindPlayersWith(item, out players);
    }

    public static bool TryFindPlayersWith(this QuestPlayerBinding player, IList<InventoryItem> items, out TaskActionPlayers players)
    {
        // A player qualifies only if connected, awake and carrying every listed item in full; the
        // calling player is excluded.
        return player.TryGetOtherPlayers(items, (i, a) => a.IsConnectedAndAwake && ItemHelper.CalculateProgress(i, a.Inventory).IsCompleted, DistanceComparer, out players);
    }

    public static bool TryFindPlayersWith(this QuestPlayerBinding player, InventoryItem item, out TaskActionPlayers players)
    {
        // Any positive available amount qualifies here, unlike the list overload, which needs the
        // full amounts.
        return player.TryGetOtherPlayers(item, (i, a) => a.IsConnectedAndAwake && ItemHelper.GetAvailableAmount(i, a.Inventory) > 0, DistanceComparer, out players);
    }

    public static bool TryGetPlayers(this QuestPlayerBinding a, Func<QuestPlayerBinding, bool> predicate, IComparer<QuestPlayerBinding> sortComparer, out TaskActionPlayers players)
    {
        // Passing null as the player to skip means the calling player can appear among the
        // results.
        return TryGetOtherPlayers(null, predicate, sortComparer, out players);
    }

    public static bool TryGetPlayers<TContext>(this QuestPlayerBinding a, TContext context, Func<TContext, QuestPlayerBinding, bool> predicate, IComparer<QuestPlayerBinding> sortComparer, out TaskActionPlayers players)
    {
        return TryGetOtherPlayers(null, context, predicate, sortComparer, out players);
    }

    public static bool TryGetPlayers<TContext>(this QuestPlayerBinding a, TContext context, Func<TContext, QuestPlayerBinding, bool> predicate, out TaskActionPlayers players)
    {
        return TryGetOtherPlayers(null, context, predicate, null, out players);
    }

    public static bool TryGetOtherPlayers(this QuestPlayerBinding player, Func<QuestPlayerBinding, bool> predicate, IComparer<QuestPlayerBinding> sortComparer, out TaskActionPlayers players)
    {
        using var _ = Temporary(m_tmpPlayers);
        foreach (var other in QuestPlayerBinding.Players)
        {
            if (other == player)
            {
                continue;
            }

            if (predicate.Invoke(other))
            {
                m_tmpPlayers.Add(other);
            }
        }

        if (sortComparer is not null)
        {
            // Without a comparer, the order of QuestPlayerBinding.Players is kept, and that order
            // decides who fills the three slots.
            m_tmpPlayers.Sort(sortComparer);
        }

        return TryGetActionPlayers(m_tmpPlayers, out players);
    }

    public static bool TryGetOtherPlayers<TContext>(this QuestPlayerBinding player, TContext context, Func<TContext, QuestPlayerBinding, bool> predicate, IComparer<QuestPlayerBinding> sortComparer, out TaskActionPlayers players)
    {
        using var _ = Temporary(m_tmpPlayers);
        foreach (var other in QuestPlayerBinding.Players)
        {
            if (other == player)
            {
                continue;
            }

            if (predicate.Invoke(context, other))
            {
                m_tmpPlayers.Add(other);
            }
        }

        if (sortComparer is not null)
        {
            m_tmpPlayers.Sort(sortComparer);
        }

        return TryGetActionPlayers(m_tmpPlayers, out players);
    }

    private static bool TryGetActionPlayers(this List<QuestPlayerBinding> members, out TaskActionPlayers players)
    {
        if (members.Count > 0)
        {
            var p0 = members[0].Player;
            // Only the first three matches are kept and unused slots are null; two matches give a
            // null p2.
            var p1 = members.Count > 1 ? members[1].Player : null;
            var p2 = members.Count > 2 ? members[2].Player : null;
            players = new TaskActionPlayers(p0, p1, p2);
            return true;
        }

        players = default;
        return false;
    }

    /// <summary>
    /// Shared by both TryGetOtherPlayers overloads and scoped by Temporary in each.
    /// </summary>
    private static readonly List<QuestPlayerBinding> m_tmpPlayers = new(8);
}
