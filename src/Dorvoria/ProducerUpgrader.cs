/*
 * Upgrades machines that have a Producer while keeping their production state. CanUpgrade is a
 * local check, and UpgradeProducer sends a command whose server handler rechecks crew and
 * installed upgrades and removes the cost before starting the Upgradable's timer. When the upgrade
 * completes, the registry calls TryUpgrade. It saves the active recipe, queue size, production
 * queue and active users, replaces the object, copies compatible recipes to the new producer and
 * spawns it. It then sends an RPC to each former user's client so their window reopens on the new
 * machine.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

public class ProducerUpgrader : IUpgrader
{
    private static CommandCall<ProducerSync> m_cmdUpgrade = new CommandCall<ProducerSync>((comp, data) => OnCmdUpgrade(comp));
    private static RpcCall<Producer> m_rpcUpgrade = new RpcCall<Producer>((comp, data) => OnRpcUpgrade(comp));

    [RuntimeInitializeOnLoadMethod]
    private static void Init()
    {
        UpgraderRegistry.Upgraders.Add(new ProducerUpgrader());
    }

    public static bool CanUpgrade(Upgradable upgradable, Producer producer, Inventory userInventory,
        TrainUpgrades upgrades)
    {
        // The producer must be idle (progress zero), and an inventory must exist that holds the
        // full cost, with the required upgrades installed.
        return producer.Progress == 0 && userInventory != null && HasUpgrades(upgradable.RequiredUpgrades, upgrades) &&
               userInventory.Contains(upgradable.Cost);
    }

    public static void UpgradeProducer(ProducerSync producer)
    {
        m_cmdUpgrade.CallCommand(producer);
    }

    private static bool HasUpgrades(ArrayReader<ItemDefinition> requiredUpgrades, TrainUpgrades upgrades)
    {
        // An empty requirement list passes even without a TrainUpgrades; otherwise a null upgrades
        // fails.
        return requiredUpgrades.Count == 0 || (upgrades != null && upgrades.IsInstalled(requiredUpgrades));
    }

    private static bool HasUpgrades(Upgradable upgradable, TrainUpgrades upgrades)
    {
        // Called from OnCmdUpgrade, where upgrades has just been found by TryGetComponentInParent.
        return upgradable.RequiredUpgrades.Count == 0 || upgrades.IsInstalled(upgradable.RequiredUpgrades);
    }
    
    private static void OnCmdUpgrade(ProducerSync producer)
    {
        // The checks are ordered so the cost is removed last, only after every other check passes,
        // and a failed RemoveBatch also stops the upgrade.
        if (producer.TryGetComponent(out Upgradable upgradable) &&
            producer.gameObject.TryGetComponentInParent(out TrainUpgrades upgrades) &&
            upgrades.Crew.IsCrew(CommandContext.Player) &&
            HasUpgrades(upgradable, upgrades) &&
            CommandContext.Player.TryGetComponentSafe(out Inventory userInventory) &&
            userInventory.RemoveBatch(upgradable.Cost))
        {
            upgradable.StartUpgrade();
        }
    }

    private static bool TryGetCompatibleRecipe(Producer newProducer, ref Recipe recipe)
    {
        // A null recipe, or one the new producer accepts as it is, stays unchanged and counts as
        // compatible.
        if (recipe == null || newProducer.IsQueueable(recipe))
        {
            return true;
        }

        // Otherwise the first recipe with the same output item that the new producer can queue
        // replaces recipe through the ref.
        DictionaryReader<ItemDefinition, Recipe[]> recipes = RuntimeAssetCache<GameResources>.Instance.RecipesByOutput;
        foreach (Recipe newRecipe in recipes[recipe.Output.Item])
        {
            if (!newProducer.IsQueueable(newRecipe))
            {
                continue;
            }

            recipe = newRecipe;
            return true;
        }

        return false;
    }

    private static void OnRpcUpgrade(Producer newProducer)
    {
        if (newProducer.TryGetComponent(out ActiveUsers users))
        {
            // The coroutine runs on the new producer and waits until the end of the frame before
            // the local user uses it again.
            newProducer.StartCoroutine(DelayedOpenWindow(users));
        }
    }

    private static IEnumerator DelayedOpenWindow(ActiveUsers users)
    {
        yield return Yield.WaitForEndOfFrame;
        // users is checked again after the wait, since the object may have been destroyed in the
        // meantime.
        if (users != null && Player.Local.TryGetComponentSafe(out User user))
        {
            user.Use(users);
        }
    }

    public bool TryUpgrade(Upgradable upgradable)
    {
        // NetworkServer.Spawn doesn't destroy old object if server and we want to be able to try another upgrader otherwise
        // keep in mind that local is also true in a hosted game
        // thus we fortunatly have to destroy the object ourselves

        if (!upgradable.TryGetComponent(out Producer producer))
        {
            return false;
        }

        // Users, recipe and queue are captured before DefaultUpgrade destroys the old object.
        NetworkReference<User>[] users = producer.TryGetComponent(out ActiveUsers activeUsers)
            ? activeUsers.Users.ToArray()
            : EmptyArray<NetworkReference<User>>.Value;
        //Save Recipe ActiveRecipe
        Recipe recipe = producer.ActiveRecipe;

        //Save Queue
        int queueSize = producer.QueueSize;

        RecipeAmount[] queuedItems = producer.TryGetComponent(out FactoryHub factoryHub)
            ? factoryHub.ProductionQueue.ToArray()
            : EmptyArray<RecipeAmount>.Value;

        //Remove Old Machine
        GameObject newProducerObject = Upgradable.DefaultUpgrade(upgradable, false);

        //Transfer Recipe data
        if (newProducerObject.TryGetComponent(out Producer newProducer) &&
            TryGetCompatibleRecipe(newProducer, ref recipe))
        {
            // QueueSize is copied only when a compatible active recipe (or null) was found.
            newProducer.ActiveRecipe = recipe;
            //Transfer Queue data
            newProducer.QueueSize = queueSize;
        }

        // Each queued entry keeps its slot index i, and entries without a compatible recipe leave
        // that slot as the new hub has it.
        if (queuedItems.Length > 0 && newProducerObject.TryGetComponent(out FactoryHub newFactoryHub))
        {
            for (int i = 0; i < queuedItems.Length; i++)
            {
                RecipeAmount queuedItem = queuedItems[i];
                if (TryGetCompatibleRecipe(newFactoryHub.Producer, ref queuedItem.Recipe))
                {
                    newFactoryHub[i] = queuedItem;
                }
            }
        }

        //Spawn new Machine
        NetworkServer.Spawn(newProducerObject);
        // Only former users get the RPC, and only when the new object has a Producer and the user
        // has a client connection.
        foreach (NetworkReference<User> user in users)
        {
            if (newProducer != null && user.Value.connectionToClient != null)
            {
                m_rpcUpgrade.CallRpc(newProducer, user.Value.connectionToClient);
            }
        }

        // Returning true stops the registry from trying further upgraders or the default upgrade.
        return true;
    }
}
