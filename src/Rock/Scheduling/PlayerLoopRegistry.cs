using System;
using UnityEngine.LowLevel;

/// <summary>
/// Adds the game's systems (static updates of culling, detection, alerts...) to a phase of the engine's player loop.
/// A negative order runs the system before the phase's scripts, zero or more after them; equal orders run as registered.
/// </summary>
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
            int index = systems.FindIndex(s => (s.type != null && m_orders.TryGetValue(s.type, out int o) ? o : 0) > order);
            systems.Insert(index < 0 ? systems.Count : index, new PlayerLoopSystem { type = type, updateDelegate = update });
            loop.subSystemList[i].subSystemList = systems.ToArray();
        }
        PlayerLoop.SetPlayerLoop(loop);
    }
}
