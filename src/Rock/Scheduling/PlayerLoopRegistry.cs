/*
 * Inserts a system into each top-level phase of the current player loop whose type is TPhase,
 * sorted by order. Orders are kept in a shared map, so later registrations sort against earlier
 * ones.
 */
using System;
using UnityEngine.LowLevel;

/// <summary>Adds the game's systems to a phase of the player loop, by order (negative: before the phase's scripts).</summary>
public static class PlayerLoopRegistry
{
    private static readonly Dictionary<Type, int> m_orders = new Dictionary<Type, int>();

    public static void Register<TPhase>(Type type, PlayerLoopSystem.UpdateFunction update, int order = 0)
    {
        m_orders[type] = order;
        var loop = PlayerLoop.GetCurrentPlayerLoop();
        for (int i = 0; i < loop.subSystemList.Length; i++)
        {
            if (loop.subSystemList[i].type != typeof(TPhase))
                continue;
            var systems = new List<PlayerLoopSystem>(loop.subSystemList[i].subSystemList ?? Array.Empty<PlayerLoopSystem>());
            // Entries without a registered order, such as the engine's, count as 0. With entries
            // -5, engine, 10, a new order 0 goes before 10. When no entry is greater, index is -1
            // and the system is appended.
            int index = systems.FindIndex(s => (s.type != null && m_orders.TryGetValue(s.type, out int o) ? o : 0) > order);
            systems.Insert(index < 0 ? systems.Count : index, new PlayerLoopSystem { type = type, updateDelegate = update });
            loop.subSystemList[i].subSystemList = systems.ToArray();
        }
        PlayerLoop.SetPlayerLoop(loop);
    }
}
