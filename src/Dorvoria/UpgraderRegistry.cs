/*
 * Tries each registered upgrader in order and stops at the first that accepts the Upgradable. If
 * none does, DefaultUpgrade replaces the object and network-spawns it.
 */
using System.Collections.Generic;

public static class UpgraderRegistry
{
    public static readonly List<IUpgrader> Upgraders = new List<IUpgrader>();

    public static void Upgrade(Upgradable upgradable)
    {
        foreach (IUpgrader upgrader in Upgraders)
        {
            if (upgrader.TryUpgrade(upgradable))
            {
                return;
            }
        }

        Upgradable.DefaultUpgrade(upgradable);
    }
}
