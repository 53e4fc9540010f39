/*
 * Every second while enabled, and only on a network server, this spawns a drillship when some
 * player has no primary drillship but carries at least one drillship core item. A prefab is picked
 * at random, placed at the landing site in the surface state and spawned on the network. Nothing
 * spawns while the landing site already holds a train or an eruption warning is active, so the
 * site holds at most one drillship at a time. OnEnable starts the loop, each tick calls
 * TrySpawnDrillship, and the player scan runs last, so it is skipped once a cheaper condition has
 * failed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Serialization;
using Dorvoria.Unity.Assets;
using Dorvoria.Unity.Quests.Runtime;

/// <summary>
/// Spawns claim drillships at the landing site when players without a drillship carry the drillship core item.
/// </summary>
public class ClaimDrillshipSpawner : MonoBehaviour
{
    [SerializeField, NotNull]
    private LandingSite m_landingSite;

    [SerializeField, NotNull]
    [Tooltip("Drillship prefabs, one is chosen randomly")]
    private Train[] m_drillshipPrefabs = EmptyArray<Train>.Value;

    [SerializeField, NotNull]
    private ItemDefinition m_drillshipCoreItem;

    [Validate("No claim drillship prefabs assigned")]
    protected bool ValidatePrefabs => m_drillshipPrefabs != null && m_drillshipPrefabs.At(0, null) != null;

    public LandingSite LandingSite
    {
        get { return m_landingSite; }
        set { m_landingSite = value; }
    }

    public ItemDefinition DrillshipCoreItem
    {
        get { return m_drillshipCoreItem; }
        set { m_drillshipCoreItem = value; }
    }

    public Train[] Prefabs
    {
        get { return m_drillshipPrefabs; }
        set { m_drillshipPrefabs = value; }
    }

    private void OnEnable()
    {
        StartCoroutine(Coroutine());
    }

    private IEnumerator Coroutine()
    {
        // One WaitForSeconds is reused for every iteration, so the loop does not allocate per
        // tick; the first check runs at once and the next ones follow about a second apart.
        var wait = new WaitForSeconds(1f);
        while (true)
        {
            TrySpawnDrillship();
            yield return wait;
        }
    }

    private void TrySpawnDrillship()
    {
        // The conditions short-circuit from left to right, so clients, an empty prefab list, an
        // occupied landing site and an active eruption warning all stop the check before any
        // player is scanned.
        if (NetworkServer.active && m_drillshipPrefabs.Length != 0 && m_landingSite.Train == null &&
            !QuestSceneBinding.Instance.IsEruptionWarning && NeedsDrillship())
        {
            var instance = Instantiate(m_drillshipPrefabs.RandomItem());
            // The instance is moved to the landing site and set to the surface state before
            // NetworkServer.Spawn, so it is already in place when it becomes a networked object.
            instance.Teleport(m_landingSite, TrainState.Surface, false);
            NetworkServer.Spawn(instance.netIdentity);
        }
    }

    private bool NeedsDrillship()
    {
        // Returns at the first player who both lacks a primary drillship and holds a core item, so
        // one such player is enough to cause a spawn.
        foreach (var player in Player.Players)
        {
            if (IsMissingDrillship(player) && HasItem(player, m_drillshipCoreItem))
                return true;
        }

        return false;
    }

    private static bool HasItem(Player player, ItemDefinition item)
    {
        // A player without an Inventory component counts as not holding the item.
        return player.TryGetComponent(out Inventory inventory) && inventory.Contains(item, 1);
    }

    private static bool IsMissingDrillship(Player player)
    {
        // A player without a TrainCrewMember component counts as not missing a drillship, so that
        // player never causes a spawn.
        return player.TryGetComponent(out TrainCrewMember member) && member.PrimaryDrillship == null;
    }
}
