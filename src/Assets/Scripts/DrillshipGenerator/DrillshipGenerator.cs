/*
 * Builds a randomized data description of a drillship: a root data object holding wagons, where
 * each wagon has a list of placed modules and its partition slot choices, plus logo, crew and
 * upgrade components. Generate seeds Unity's global random generator and runs the placement steps
 * in a fixed order. Each step writes into the shared wagon data that later steps read back.
 * Exterior modules, doors and turrets come first, then floors and walls, then interior devices,
 * which are checked for floor support, door clearance and overlap against what is already
 * recorded. Exterior modules search along a wagon's Z axis in steps of four cells and then outward
 * across neighbouring wagons; interior devices are pushed toward a wall and slid along it until a
 * free, supported spot is found.
 */
using System;
using System.Linq;
using UnityEngine;

public class DrillshipGenerator
{
    /// <summary>
    /// Supplies the first, middle and last wagon prefabs that are read for grid sizes and partition
    /// slots; the generated data only references items, variants and slot keys.
    /// </summary>
    public readonly TrainWagonSetup Setup;
    /// <summary>
    /// Output of Generate; it holds WagonComponent plus the logo, crew and upgrade components added
    /// by the setup steps.
    /// </summary>
    public readonly DataGameObject Root;
    public readonly DataTrainWagons WagonComponent;

    public int WagonCount => WagonComponent.WagonCount;

    /// <summary>
    /// Selection weight for random wagon picks: an end wagon counts as one block and each middle
    /// wagon as three, so GetSegmentFromBlock favours middle wagons. For example, 4 wagons give 4 +
    /// 2*2 = 8 blocks. With one or two wagons there is no middle wagon and the count equals
    /// WagonCount.
    /// </summary>
    public int BlockCount => WagonCount + Math.Max(0, WagonCount - 2) * 2;

    /// <summary>
    /// Each wagon entry is a data object whose DataWagon component carries the list of placed
    /// modules that every placement and overlap check reads.
    /// </summary>
    public DataWagon this[int index] => WagonComponent.Wagons[index].Components.FirstOfType<DataWagon>();

    /// <summary>
    /// Layout choices for middle wagons; PlacePartitions picks among all entries with equal chance,
    /// including the default value at index 0.
    /// </summary>
    public SegmentLayout[] Layouts = new SegmentLayout[]
    {
        default,
        new SegmentLayout (PartitionType.Full, PartitionType.Hole, PartitionType.Full, PartitionType.None, PartitionType.None, PartitionType.None, PartitionType.None),
        new SegmentLayout (PartitionType.Hole, PartitionType.Full, PartitionType.Hole, PartitionType.Full, PartitionType.None, PartitionType.Hole, PartitionType.None),
        new SegmentLayout (PartitionType.Hole, PartitionType.None, PartitionType.None, PartitionType.None, PartitionType.None, PartitionType.None, PartitionType.None),
        new SegmentLayout (PartitionType.None, PartitionType.None, PartitionType.Hole, PartitionType.None, PartitionType.None, PartitionType.None, PartitionType.None),
    };

    public DrillshipGenerator (TrainWagonSetup setup)
    {
        Setup = setup;
        WagonComponent = new DataTrainWagons ();
        Root = new DataGameObject ();
        Root.Add (WagonComponent);
    }

    public void Generate (DrillshipDefinition definition, int seed)
    {
        // Seeding the global generator makes the same definition and seed reproduce the same ship,
        // but only while every Random call below keeps its order; adding, removing or reordering
        // one shifts every later result.
        UnityEngine.Random.InitState (seed);

        // Wagons must all exist first because WagonCount, BlockCount and GetWagonPrefab depend on
        // the final count; a wagon only maps to the last prefab once no wagon follows it.
        for (int i = 0; i < definition.SegmentCount; i++)
            AddWagon ();

        SetLogo (definition.Logo);
        SetUpgrades (definition.Upgrades);
        SetCrew (definition.Crew);
        // Top-tier factory modules get one fewer of each type on ships with one or two wagons.
        PlaceFactoryModules (definition.PrimaryType, definition.Tier, WagonCount > 2 ? 0 : -1);
        // Lower defense raises the chance of doors on both sides of a wagon. Doors must be placed
        // before interior devices, because IsValidInternalPlacement keeps ground devices clear of
        // door modules already in the wagon.
        PlaceDoors (1f - definition.Defense);
        PlaceTurrets (definition.Defense);

        int tier = definition.Tier;

        // Lower tiers get a negative extra count: for Tier 3, tier 2 runs with -1 and tier 1 with
        // -2, so they receive fewer modules, and a total of zero or less places none. With Tier 1
        // or lower the loop body does not run.
        while (--tier > 0)
            PlaceFactoryModules (definition.PrimaryType, tier, tier - definition.Tier);

        // Counts are drawn inclusive of min and max, and a pass stops early as soon as one module
        // finds no room on any wagon.
        PlaceModules ("CargoModule", definition.Tier, 1, 1);
        PlaceModules ("PowerModule", definition.Tier, 2, 2);

        PlaceModules ("CargoModule", definition.Tier, 0, 1);
        PlaceModules ("PowerModule", definition.Tier, 0, 1);

        tier = definition.Tier;

        while (--tier > 0)
        {
            PlaceModules ("CargoModule", tier, 1, 2);
            PlaceModules ("PowerModule", tier, 1, 2);
        }

        // Partitions must precede the interior devices because HasFloorSupport only accepts
        // upper-floor devices over floor slots these steps have filled.
        PlacePartitions ();
        PlaceDevice (RuntimeAssetCache<DrillshipGeneratorCache>.Instance.PilotSeat, 0, normalizedX: 0.5f, normalizedZ: 1f, upperFloor: false);
        PlaceChests ();
        PlaceBanners ();

        // This runs after all factory modules are placed because the station count comes from how
        // many production modules of each type ended up on the ship; for example, 3 modules give 3
        // to 6 stations.
        foreach (var type in RuntimeAssetCache<DrillshipGeneratorCacheBase>.Instance.FactoryTypes)
        {
            int count = GetProductionModuleCount (type);

            if (count > 0)
                PlaceControlStations (type, Math.Max (1, UnityEngine.Random.Range (count, (count + 4))));
        }

        PlaceAdditionalEquipment (smallMin: 3, smallMax: 6, largeMin: 6, largeMax: 12);
        // Chests must already be placed; every chest and every cargo module found in the wagons
        // gets its own loot roll.
        PlaceLoot (definition.ChestLoot, new ItemDefinition[]{ RuntimeAssetCache<DrillshipGeneratorCache>.Instance.Chest.Item });
        PlaceLoot (definition.CargoLoot, RuntimeAssetCache<DrillshipGeneratorCacheBase>.Instance.Modules.Where (s => s.name.Contains ("CargoModule", StringComparison.OrdinalIgnoreCase)).ToArray ());
        PlaceSpawnPoints ();
    }

    /// <summary>
    /// New wagons are appended, so the previously last wagon becomes a middle wagon for
    /// GetWagonPrefab.
    /// </summary>
    public void AddWagon ()
    {
        var wagon = new DataGameObject ();
        wagon.Add (new DataWagon ());
        WagonComponent.Wagons.Add (wagon);
    }

    public void SetLogo (ResourceDefinition logo)
    {
        Root.Components.Add (new DataDrillshipLogo () { Sprite = logo });
    }

    public void SetCrew (DrillshipCrewDefinition crew)
    {
        var dataCrew = new DataDrillshipCrew () { Definition = crew };

        if (WagonCount >= 3)
            dataCrew.InitialSpawnCount = 20;
        else if (WagonCount == 2)
            dataCrew.InitialSpawnCount = 14;
        else
            dataCrew.InitialSpawnCount = 8;

        Root.Components.Add (dataCrew);
    }

    /// <summary>
    /// With one wagon, index 0 returns the first prefab and the last prefab is unused; with two, no
    /// middle prefab is used.
    /// </summary>
    public Wagon GetWagonPrefab (int index)
    {
        return
            index == 0 ? Setup.FirstWagonPrefab :
            (index != (WagonCount - 1)) ? Setup.MiddleWagonPrefab :
            Setup.LastWagonPrefab;
    }

    public void PlaceSpawnPoints ()
    {
    }

    public void PlaceLoot (LootDefinition[] loot, ItemDefinition[] modules)
    {
        // Returning here keeps the random pick below from indexing an empty array.
        if (loot.Length == 0)
            return;

        for (int wagonIndex = 0; wagonIndex < WagonCount; wagonIndex++)
        {
            foreach (var module in this[wagonIndex].Modules)
            {
                // Matching is by item definition, so only modules whose item appears in modules
                // get a storage component, and each of them draws a loot entry independently.
                if (!modules.Contains (module.Module))
                    continue;

                var storage = module.GetOrAddComponent<DataInventory> ();
                SpawnLoot (storage, loot[UnityEngine.Random.Range (0, loot.Length)]);
            }
        }
    }

    public void SpawnLoot (DataInventory data, LootDefinition lootDefinition)
    {
        var inventory = new ListInventory ();
        lootDefinition.SpawnLoot (inventory, 1f, 1f);
        // Overwrites whatever slots the storage already had.
        data.Slots = inventory.Items.Select (s => (DataInventorySlot)s).ToArray ();
    }

    public void SetUpgrades (ItemDefinition[] upgrades)
    {
        var data = Root.GetOrAddComponent<DataTrainUpgrades> ();

        // Each upgrade kind takes the first item of its type; further items of the same type stay
        // in Upgrades.
        data.Core = upgrades.OfType<TrainCoreItemDefinition> ().FirstOrDefault ();
        data.Drill = upgrades.OfType<TrainDrillItemDefinition> ().FirstOrDefault ();
        data.Engine = upgrades.OfType<TrainEngineItemDefinition> ().FirstOrDefault ();
        data.Hull = upgrades.OfType<TrainHullItemDefinition> ().FirstOrDefault ();
        data.Tracks = upgrades.OfType<TrainTracksItemDefinition> ().FirstOrDefault ();
        // Except yields distinct items, so duplicates in upgrades appear once in Upgrades; the
        // null entries that stand for missing kinds do not remove any real item.
        data.Upgrades = upgrades.Except (new ItemDefinition[] { data.Core, data.Drill, data.Engine, data.Hull, data.Tracks }).ToArray ();
    }

    public void PlaceAdditionalEquipment (int smallMin, int smallMax, int largeMin, int largeMax)
    {
        for (int i = 0; i < WagonCount; i++)
        {
            // End wagons (including a single wagon) draw smallMin..smallMax inclusive, and middle
            // wagons draw largeMin..largeMax; placements that find no room are dropped, so fewer
            // devices may appear.
            int count =
                i == 0 || i == WagonCount - 1 ? UnityEngine.Random.Range (smallMin, smallMax + 1) :
                UnityEngine.Random.Range (largeMin, largeMax + 1);

            for (int j = 0; j < count; j++)
                PlaceDevice (RuntimeAssetCache<DrillshipGeneratorCache>.Instance.InteriorDevices.At (UnityEngine.Random.Range (0, RuntimeAssetCache<DrillshipGeneratorCache>.Instance.InteriorDevices.Count), null), i);
        }
    }

    public void PlaceBanners ()
    {
        for (int i = 0; i < WagonCount; i++)
        {
            // Integer Range excludes its upper bound: end wagons get 1 or 2 banners, middle wagons
            // 2 to 4.
            int count =
                i == 0 || i == WagonCount - 1 ? UnityEngine.Random.Range (1, 3) :
                UnityEngine.Random.Range (2, 5);

            for (int j = 0; j < count; j++)
                PlaceDevice (RuntimeAssetCache<DrillshipGeneratorCache>.Instance.BannerSmall, i);
        }
    }

    public void PlaceControlStations (FactoryType factoryType, int count)
    {
        var stations = RuntimeAssetCache<DrillshipGeneratorCache>.Instance.ControlStations[factoryType];

        for (int j = 0; j < count; j++)
        {
            // The block-weighted pick gives a middle wagon about three times the stations of an
            // end wagon.
            int segmentIndex = GetSegmentFromBlock (UnityEngine.Random.Range (0, BlockCount));
            PlaceDevice (stations[UnityEngine.Random.Range (0, stations.Count)].GetComponent<GridModule> (), segmentIndex);
        }
    }

    public int GetProductionModuleCount (FactoryType factoryType)
    {
        int count = 0;

        for (int i = 0; i < WagonCount; i++)
        {
            foreach (var module in this[i].Modules)
            {
                // Only the first prefab of each placed module's item is checked for a production
                // component.
                if (module.Module.Prefabs[0].TryGetComponentSafe<ProductionModule> (out var productionModule) && productionModule.FactoryType == factoryType)
                    count++;
            }
        }

        return count;
    }

    public void PlaceChests ()
    {
        for (int i = 0; i < WagonCount; i++)
        {
            int count =
                i == 0 || i == WagonCount - 1 ? UnityEngine.Random.Range (1, 3) :
                UnityEngine.Random.Range (2, 5);

            for (int j = 0; j < count; j++)
                PlaceDevice (RuntimeAssetCache<DrillshipGeneratorCache>.Instance.Chest, i);
        }
    }

    public void PlacePartitions ()
    {
        for (int i = 0; i < WagonCount; i++)
        {
            // End wagons only set their first floor slot: half the time to a hole, otherwise to
            // None, which GetPrefab maps to null and so leaves the slot empty.
            if (i == 0 || i == WagonCount - 1)
            {
                var pair = GetSegmentPair (i);
                PlaceFloor (pair, floorIndex: 0, floorType: UnityEngine.Random.value < 0.5f ? PartitionType.Hole : PartitionType.None);
            }
            else
            {
                PlacePartitions (i, Layouts[UnityEngine.Random.Range (0, Layouts.Length)]);
            }
        }
    }

    public void PlacePartitions (int segment, SegmentLayout layout)
    {
        var pair = GetSegmentPair (segment);

        // Each call silently does nothing when the wagon prefab has fewer slots with that name
        // than the index asks for.
        PlaceFloor (pair, floorIndex: 0, layout.FloorA);
        PlaceFloor (pair, floorIndex: 1, layout.FloorB);
        PlaceFloor (pair, floorIndex: 2, layout.FloorC);

        PlaceWall (pair, upper: true, wallIndex: 0, layout.WallUpAB);
        PlaceWall (pair, upper: true, wallIndex: 1, layout.WallUpBC);
        PlaceWall (pair, upper: false, wallIndex: 0, layout.WallDownAB);
        PlaceWall (pair, upper: false, wallIndex: 1, layout.WallDownBC);
    }

    public void PlaceFloor (DataObjectPair pair, int floorIndex, PartitionType floorType)
    {
        if (!TryFindSlot (pair, "Floor", floorIndex, out var slot))
            return;

        // Any type other than Full or Hole yields null, which SetSlotPrefab turns into an empty
        // slot.
        var prefab = GetPrefab (
            floorType,
            RuntimeAssetCache<DrillshipGeneratorCache>.Instance.FloorFull,
            RuntimeAssetCache<DrillshipGeneratorCache>.Instance.FloorHole
        );

        var prefabData = SetSlotPrefab (slot, prefab);

        // The ladder slot belongs to the floor prefab itself, so it is looked up on that prefab
        // and recorded in the nested data object returned by SetSlotPrefab, not in the wagon data.
        if (floorType == PartitionType.Hole && TryFindSlot (prefab.gameObject, prefabData, "Ladder", 0, out var ladderSlotData))
            SetSlotPrefab (ladderSlotData, RuntimeAssetCache<DrillshipGeneratorCache>.Instance.Ladder);
    }

    public bool HasFloor (DataObjectPair pair, int floorIndex)
    {
        // The lookup also creates an empty slot entry in the wagon data when none existed, so the
        // check has a side effect.
        return TryFindSlot (pair, "Floor", floorIndex, out var slot) && slot.SubpartItem != null;
    }

    public void PlaceWall (DataObjectPair pair, bool upper, int wallIndex, PartitionType wallType)
    {
        if (!TryFindSlot (pair, upper ? "WallUp" : "WallDown", wallIndex, out var slot))
            return;

        var prefab = upper ?
        GetPrefab (wallType, RuntimeAssetCache<DrillshipGeneratorCache>.Instance.WallUpFull, RuntimeAssetCache<DrillshipGeneratorCache>.Instance.WallUpHole) :
        GetPrefab (wallType, RuntimeAssetCache<DrillshipGeneratorCache>.Instance.WallDownFull, RuntimeAssetCache<DrillshipGeneratorCache>.Instance.WallDownHole);

        var prefabData = SetSlotPrefab (slot, prefab);

        // As with ladders, the door goes into the wall prefab's own slot, stored under the wall's
        // nested data object.
        if (wallType == PartitionType.Hole && TryFindSlot (prefab.gameObject, prefabData, "Door", 0, out var doorSlotData))
            SetSlotPrefab (doorSlotData, RuntimeAssetCache<DrillshipGeneratorCache>.Instance.Door);
    }

    public DataGameObject SetSlotPrefab (DataSubpartSlot slot, Subpart subpart)
    {
        // A null subpart clears all three fields. Otherwise a fresh nested data object named after
        // the subpart replaces the old one, discarding any nested slot data from an earlier
        // assignment.
        slot.SubpartItem = subpart != null ? subpart.Item : null;
        slot.VariantName = subpart != null ? subpart.VariantKey : null;
        slot.Subpart = subpart != null ? new DataGameObject () { ObjectId = ((UnityEngine.Object)subpart).name } : null;
        return slot.Subpart;
    }

    public bool TryFindSlot (GameObject prefab, DataGameObject prefabData, string slotName, int slotIndex, out DataSubpartSlot slotData)
    {
        return TryFindSlot (new DataObjectPair (prefab, prefabData), slotName, slotIndex, out slotData);
    }

    public bool TryFindSlot (DataObjectPair pair, string slotName, int slotIndex, out DataSubpartSlot slotData)
    {
        // Slots are matched by name in the enumeration order of persistent.Objects, and slotIndex
        // counts only the matches: index 1 for "Floor" is the second Floor slot met. A prefab
        // without ExplicitPersistence yields false. On a match, data entries are created on demand
        // under the same key.
        if (pair.Object.TryGetComponentSafe<ExplicitPersistence> (out var persistent))
        {
            foreach (var entry in persistent.Objects)
            {
                if (entry.Value.TryGetComponentSafe<SubpartSlot> (out var subpartSlot) && subpartSlot.SlotName == slotName)
                {
                    if (slotIndex-- == 0)
                    {
                        slotData = pair.Data.GetOrAddComponent<DataExplicitGameObjects> ().GetOrAdd (entry.Key).GetOrAddComponent<DataSubpartSlot> ();
                        return true;
                    }
                }
            }
        }

        slotData = null;
        return false;
    }

    public DataObjectPair GetSegmentPair (int segment)
    {
        return new DataObjectPair
        {
            Object = GetWagonPrefab (segment).gameObject,
            Data = WagonComponent.Wagons[segment],
        };
    }

    /// <summary>
    /// With a reference type, none defaults to null, which callers treat as an empty slot.
    /// </summary>
    public static T GetPrefab<T> (PartitionType type, T full, T hole, T none = default)
    {
        switch (type)
        {
            case PartitionType.Full: return full;
            case PartitionType.Hole: return hole;
            default: return none;
        }
    }

    public void PlaceDoors (float doubleDoorChance)
    {
        for (int i = 0; i < WagonCount; i++)
        {
            if (UnityEngine.Random.value < doubleDoorChance)
            {
                PlaceModule (i, RuntimeAssetCache<DrillshipGeneratorCache>.Instance.DoorModuleLogo, leftSide: true);
                PlaceModule (i, RuntimeAssetCache<DrillshipGeneratorCache>.Instance.DoorModuleLogo, leftSide: false);
            }
            else
            {
                // With a single door, the side is random, and the other side is tried only when
                // the first has no room.
                bool leftSide = UnityEngine.Random.value < 0.5f;

                if (!PlaceModule (i, RuntimeAssetCache<DrillshipGeneratorCache>.Instance.DoorModuleLogo, leftSide))
                    PlaceModule (i, RuntimeAssetCache<DrillshipGeneratorCache>.Instance.DoorModuleLogo, !leftSide);
            }
        }
    }

    public void PlaceTurrets (float defense)
    {
        // Expected turrets scale with wagon count and defense. For example, 3 wagons at defense
        // 0.5 give expected 3; spread 0.4 makes total a rounded value from 1.8 to 4.2, and 50 to
        // 70 percent of it goes to the first group, the rest to the second.
        float expected = WagonCount * 2 * defense;
        float spread = WagonCount >= 3 ? 0.4f : 0.2f;
        float minHighRatio = 0.5f;
        float maxHighRatio = WagonCount >= 3 ? 0.7f : 0.6f;
        float randomFactor = WagonCount == 1 ? 1f : 0.25f;
        // Normally the first group is placed with leftSide true and the second with false; on a
        // single wagon this flag swaps the two, half the time.
        bool leftOnly = WagonCount == 1 && UnityEngine.Random.value < 0.5f;
        int total = UnityEngine.Mathf.RoundToInt (UnityEngine.Random.Range (expected * (1f - spread), expected * (1f + spread)));
        int high = UnityEngine.Mathf.RoundToInt (UnityEngine.Random.Range (minHighRatio, maxHighRatio) * total);
        int low = total - high;

        for (int i = 0; i < high; i++)
        {
            // Members get evenly spaced centers along the whole ship at (i+1)/(n+1), each jittered
            // by up to randomFactor of the spacing, so a single wagon gets full jitter and longer
            // ships stay close to even spacing.
            float fraction = 1f / (high + 1f);
            float center = (i + 1) * fraction;
            float randomPosition = UnityEngine.Mathf.Clamp01 (UnityEngine.Random.Range (center - fraction * randomFactor, center + fraction * randomFactor));

            // The 0.999 keeps position 1 inside the last wagon. The remainder within the wagon is
            // inverted. For example, with 3 wagons, position 0.5 gives 1.5, so index 1 and
            // normalized 0.5; position 0.2 gives 0.6, so index 0 and normalized 0.4.
            int index = UnityEngine.Mathf.FloorToInt (randomPosition * WagonCount * 0.999f);
            float normalizedPosition = UnityEngine.Mathf.Clamp01 (1f - ((randomPosition * WagonCount) - index));

            PlaceModule (index, RuntimeAssetCache<DrillshipGeneratorCache>.Instance.TurretModule, leftSide: !leftOnly, normalizedWagonPosition: normalizedPosition);
        }

        for (int i = 0; i < low; i++)
        {
            float fraction = 1f / (low + 1f);
            float center = (i + 1) * fraction;
            float randomPosition = UnityEngine.Mathf.Clamp01 (UnityEngine.Random.Range (center - fraction * randomFactor, center + fraction * randomFactor));

            int index = UnityEngine.Mathf.FloorToInt (randomPosition * WagonCount * 0.999f);
            float normalizedPosition = UnityEngine.Mathf.Clamp01 (1f - ((randomPosition * WagonCount) - index));

            PlaceModule (index, RuntimeAssetCache<DrillshipGeneratorCache>.Instance.TurretModule, leftSide: leftOnly, normalizedWagonPosition: normalizedPosition);
        }
    }

    public void PlaceModules (string partialName, int tier, int min, int max)
    {
        // A tier outside the list gives the default entry.
        var tierList = RuntimeAssetCache<DrillshipGeneratorCache>.Instance.Tiers.At (tier, default);
        // The first module group whose name contains partialName supplies the variants: top is its
        // Y-facing variant and left its X-facing one.
        var modules = tierList.Modules.OrEmpty().FirstOrDefault(s => s.name.Contains(partialName, StringComparison.OrdinalIgnoreCase)).GetModules();

        var top = modules.FirstOrDefault(s => s.ExteriorDirection == AxisFlags.Y);
        var left = modules.FirstOrDefault(s => s.ExteriorDirection == AxisFlags.X);

        int count = UnityEngine.Random.Range (min, max + 1);

        for (int i = 0; i < count; i++)
        {
            // Each module tries the roof variant, then the side variant; the loop ends at the
            // first module that fits nowhere.
            if (!PlaceModule (top) && !PlaceModule (left))
                break;
        }
    }

    public void PlaceFactoryModules (FactoryType primaryType, int tier, int extraCount = 0)
    {
        // The primary type gets 2 or 3 modules plus extraCount. Other types get 1 or 2, or 0 or 1
        // when either they or the primary type is the research factory.
        if (primaryType != null)
            PlaceFactoryModule (primaryType, tier, extraCount + UnityEngine.Random.Range (2, 4));

        foreach (var factoryType in RuntimeAssetCache<DrillshipGeneratorCacheBase>.Instance.FactoryTypes)
        {
            if (factoryType == primaryType)
                continue;

            int count = factoryType == RuntimeAssetCache<DrillshipGeneratorCache>.Instance.FactoryResearch || primaryType == RuntimeAssetCache<DrillshipGeneratorCache>.Instance.FactoryResearch ?
            UnityEngine.Random.Range (0, 2) :
            UnityEngine.Random.Range (1, 3);

            PlaceFactoryModule (factoryType, tier, extraCount + count);
        }
    }

    public void PlaceFactoryModule (FactoryType factoryType, int tier, int count)
    {
        var module = FindFactoryModule (factoryType, tier);
        PlaceModule (module, count);
    }

    public void PlaceModule (GridModule module, int count)
    {
        for (int i = 0; i < count; i++)
            PlaceModule (module);
    }

    public int GetSegmentFromBlock (int blockIndex)
    {
        // Blocks map to wagons as follows: with 4 wagons, block 0 goes to 0, 1 to 3 go to 1, 4 to
        // 6 go to 2, and 7 goes to 3.
        return blockIndex == 0 ? 0 : ((blockIndex - 1) / 3) + 1;
    }

    public bool PlaceModule (GridModule module)
    {
        // The search fans out from a weighted random wagon. Starting at 2 of 4 wagons, the order
        // is 2, 3, 1, 0. The i > 0 check keeps the start wagon from being tried twice, and each
        // wagon tries the chosen side before the other.
        int index = GetSegmentFromBlock (UnityEngine.Random.Range (0, BlockCount));
        bool left = UnityEngine.Random.value < 0.5f;

        for (int i = 0; i < WagonCount; i++)
        {
            if (index + i < WagonCount)
            {
                if (PlaceModule (index + i, module, left) || PlaceModule (index + i, module, !left))
                    return true;
            }

            if (i > 0 && index - i >= 0)
            {
                if (PlaceModule (index - i, module, left) || PlaceModule (index - i, module, !left))
                    return true;
            }
        }

        return false;
    }

    public GridModule FindFactoryModule (FactoryType factory, int tier)
    {
        // Returns the first variant in the tier whose production type matches. The result is null
        // when none does.
        var tierList = RuntimeAssetCache<DrillshipGeneratorCache>.Instance.Tiers.At (tier, default);

        foreach (var item in tierList.Modules.OrEmpty ())
        {
            foreach (var prefab in item.GetModules ())
            {
                if (prefab.TryGetComponentSafe<ProductionModule> (out var factoryModule) && factoryModule.FactoryType == factory)
                    return prefab;
            }
        }

        return null;
    }

    public bool PlaceModule (int wagonIndex, GridModule prefab, bool leftSide)
    {
        // Without an explicit position, the module starts at a random point along the wagon.
        return PlaceModule (wagonIndex, prefab, leftSide, UnityEngine.Random.value);
    }

    public bool PlaceModule (int wagonIndex, GridModule prefab, bool leftSide, float normalizedWagonPosition)
    {
        var wagonPrefab = GetWagonPrefab (wagonIndex);
        var wagon = this[wagonIndex];
        var grid = wagonPrefab.GetComponentInDirectChildren<GridContainer> (true);

        int length = grid.SizeZ - prefab.SizeZ;
        // Snaps the start Z to a multiple of four within 0..length. For example, with grid SizeZ
        // 20 and a module of 4, length is 16 and there are five slots; position 0.5 gives
        // floor(2.4975)*4 = 8, and a position near 1 gives 16.
        int index = Mathf.FloorToInt (normalizedWagonPosition * 0.999f * (length / 4 + 1)) * 4;

        var data = new DataModuleGameObject ();

        // Y-facing modules go on the roof at height 12 and X 0, unrotated, whatever leftSide says.
        if (prefab.ExteriorDirection == AxisFlags.Y)
        {
            data.Placement.X = 0;
            data.Placement.Y = 12;
            data.Placement.Z = (byte)index;
            data.Placement.RotationY = 0;
        }
        else if (leftSide)
        {
            data.Placement.X = 1;
            data.Placement.Y = 0;
            data.Placement.Z = (byte)(index + prefab.SizeZ);
            data.Placement.RotationY = 2;
        }
        else
        {
            data.Placement.X = (byte)(grid.SizeX - 1);
            data.Placement.Y = 0;
            data.Placement.Z = (byte)index;
            data.Placement.RotationY = 0;
        }

        // On success, the placement stored is the one TryFindExternalPlacement may have shifted.
        if (TryFindExternalPlacement (wagon, ref data.Placement, grid.Size, prefab.Size))
        {
            data.Module = prefab.Item;
            data.ModuleVariant = prefab.VariantKey;
            wagon.Modules.Add (data);
            return true;
        }

        return false;
    }

    public bool PlaceDevice (GridModule module, int segmentIndex)
    {
        // A random floor is tried first, then the other floor.
        bool upperFloor = UnityEngine.Random.value > 0.5f;
        return PlaceDevice (module, segmentIndex, upperFloor) || PlaceDevice (module, segmentIndex, !upperFloor);
    }

    public bool PlaceDevice (GridModule module, int segmentIndex, bool upperFloor)
    {
        float normalizedPosition = UnityEngine.Random.value;
        int wallIndex = UnityEngine.Random.Range (0, 4);

        // Walls are tried in this order: the chosen wall, the opposite one, then the two remaining
        // ones.
        return
            PlaceAlongWall (module, segmentIndex, normalizedPosition, wallIndex, upperFloor) ||
            PlaceAlongWall (module, segmentIndex, normalizedPosition, wallIndex + 2, upperFloor) ||
            PlaceAlongWall (module, segmentIndex, normalizedPosition, wallIndex + 1, upperFloor) ||
            PlaceAlongWall (module, segmentIndex, normalizedPosition, wallIndex + 3, upperFloor);
    }

    public bool PlaceAlongWall (GridModule module, int segmentIndex, float normalizedPosition, int wallIndex, bool upperFloor)
    {
        float x = normalizedPosition;
        float z = 0f;

        // Each step maps (x, z) to (1 - z, x), walking the same position p around the square: wall
        // 0 gives (p, 0), 1 gives (1, p), 2 gives (1 - p, 1) and 3 gives (0, 1 - p).
        wallIndex %= 4;

        for (int i = 0; i < wallIndex; i++)
        {
            float currentX = x;
            x = 1f - z;
            z = currentX;
        }

        return PlaceDevice (module, segmentIndex, x, z, upperFloor);
    }

    public bool PlaceDevice (GridModule prefab, int segmentIndex, float normalizedX, float normalizedZ, bool upperFloor = false)
    {
        var wagonPrefab = GetWagonPrefab (segmentIndex);
        var wagon = this[segmentIndex];
        var grid = wagonPrefab.GetComponentInDirectChildren<GridContainer> (true);
        var gridPlacement = default(GridPlacement);

        float distanceX = Math.Min (normalizedX, 1f - normalizedX);
        float distanceZ = Math.Min (normalizedZ, 1f - normalizedZ);
        // The device faces its nearest edge: closer to an X edge gives 0 at low X or 2 at high X;
        // otherwise it is 3 at low Z and 1 at high Z. The pilot seat at (0.5, 1) has distanceX 0.5
        // and distanceZ 0, so it gets rotation 1.
        gridPlacement.RotationY = (byte)(distanceX < distanceZ ? normalizedX < 0.5f ? 0 : 2 : normalizedZ < 0.5f ? 3 : 1);
        // Height 6 for the upper floor is the only raised height HasFloorSupport accepts.
        gridPlacement.Y = (byte)(upperFloor ? 6 : 0);

        var rotatedSize = GridPlacement.CalculateOrientedSize (prefab.Size, gridPlacement.RotationY);

        var minMax = new BoundsI ();
        // After rotation the oriented size can be negative on an axis; the anchor range is then
        // shifted so the footprint still stays inside the grid.
        minMax.Min.x = rotatedSize.x > 0 ? 0 : -rotatedSize.x;
        minMax.Max.x = rotatedSize.x > 0 ? grid.SizeX - rotatedSize.x : grid.SizeX;
        minMax.Min.z = rotatedSize.z > 0 ? 0 : -rotatedSize.z;
        minMax.Max.z = rotatedSize.z > 0 ? grid.SizeZ - rotatedSize.z : grid.SizeZ;

        // Leaving out the outermost X columns matches the narrowed grid bounds in
        // CanPlaceInternalModule.
        minMax.Min.x += 1;
        minMax.Max.x -= 1;

        gridPlacement.X = (byte)Mathf.RoundToInt (Mathf.Lerp (minMax.Min.x, minMax.Max.x, normalizedX));
        gridPlacement.Z = (byte)Mathf.RoundToInt (Mathf.Lerp (minMax.Min.z, minMax.Max.z, normalizedZ));

        if (PlaceDevice (prefab, segmentIndex, gridPlacement, grid.Size))
            return true;

        // On failure the device slides along its wall: along Z when it faces an X edge, otherwise
        // along X. It alternates -i and +i out to the farther end of the anchor range.
        int maxDistance = distanceX < distanceZ ? Math.Max (minMax.Max.z - gridPlacement.Z, gridPlacement.Z - minMax.Min.z) : Math.Max (minMax.Max.x - gridPlacement.X, gridPlacement.X - minMax.Min.x);
        var axis = distanceX < distanceZ ? new Vector3I (0, 0, 1) : new Vector3I (1, 0, 0);

        for (int i = 1; i <= maxDistance; i++)
        {
            if (PlaceDevice (prefab, segmentIndex, new GridPlacement (gridPlacement.GridPosition - axis * i, (int)gridPlacement.RotationY), grid.Size))
                return true;

            if (PlaceDevice (prefab, segmentIndex, new GridPlacement (gridPlacement.GridPosition + axis * i, (int)gridPlacement.RotationY), grid.Size))
                return true;
        }

        return false;
    }

    public bool PlaceDevice (GridModule prefab, int segmentIndex, GridPlacement gridPlacement, Vector3I gridSize)
    {
        if (CanPlaceInternalModule (segmentIndex, ref gridPlacement, gridSize, prefab.Size))
        {
            var data = new DataModuleGameObject ();
            data.Placement = gridPlacement;
            data.Module = prefab.Item;
            data.ModuleVariant = prefab.VariantKey;

            this[segmentIndex].Modules.Add (data);
            return true;
        }

        return false;
    }

    public bool CanPlaceInternalModule (int segmentIndex, ref GridPlacement placement, Vector3I gridSize, Vector3I moduleSize)
    {
        // Floor support is checked first. The placement must then lie inside the grid without its
        // outer X columns, overlap nothing in the wagon, and keep clear of doors and the end
        // areas.
        var moduleBounds = placement.CalculateBounds (moduleSize);

        if (!HasFloorSupport (segmentIndex, moduleBounds))
            return false;

        var gridBounds = new BoundsI (Vector3I.Zero, gridSize);
        gridBounds.Min.x += 1;
        gridBounds.Max.x -= 1;

        return
        gridBounds.Contains (moduleBounds) &&
        IsAreaEmpty (this[segmentIndex], placement, moduleSize) &&
        IsValidInternalPlacement (segmentIndex, moduleBounds, gridSize);
    }

    private bool HasFloorSupport (int segmentIndex, BoundsI moduleBounds)
    {
        // Ground-level devices always count as supported; any height other than 0 or 6 is
        // rejected.
        if (moduleBounds.Min.y == 0)
            return true;

        if (moduleBounds.Min.y != 6)
            return false;

        bool supported1 = false, supported2 = false;
        var segmentPair = GetSegmentPair (segmentIndex);

        if (segmentPair.Object.TryGetComponentSafe<ExplicitPersistence> (out var persistent))
        {
            foreach (var entry in persistent.Objects)
            {
                if (!entry.Value.TryGetComponentSafe<FloorSubpartSlot> (out var subpartSlot) || subpartSlot.SlotName != "Floor")
                    continue;

                // Only floor slots holding an item count, so slots set to None or never set are
                // skipped. Each Z end of the module must fall within some filled slot's
                // Min.y..Max.y range, and the two ends may lie over different slots.
                var subpart = segmentPair.Data.GetComponent<DataExplicitGameObjects> ()?.Get (entry.Key)?.GetComponent<DataSubpartSlot> ();

                if (subpart == null || subpart.SubpartItem == null)
                    continue;

                if (moduleBounds.Min.z >= subpartSlot.Min.y && moduleBounds.Min.z <= subpartSlot.Max.y)
                    supported1 = true;

                if (moduleBounds.Max.z >= subpartSlot.Min.y && moduleBounds.Max.z <= subpartSlot.Max.y)
                    supported2 = true;
            }
        }

        return supported1 && supported2;
    }

    public bool IsValidInternalPlacement (int segmentIndex, BoundsI moduleBounds, Vector3I gridSize)
    {
        // Upper-floor devices skip the door and end-area checks entirely.
        if (moduleBounds.Min.y > 0) // skip walls end prevent problems with indoor furniture blocking doors
            return true;

        int around = 2;
        int onlyInExterior = 1;

        foreach (var module in this[segmentIndex].Modules)
        {
            // Only door modules matter here. Their bounds are widened by 2 cells in X and 1 in Z,
            // so ground devices keep that margin from each door.
            if (module.Module != RuntimeAssetCache<DrillshipGeneratorCache>.Instance.DoorModuleLogo.Item)
                continue;

            var door = module.Module.GetModulePrefab (module.ModuleVariant);
            var doorBounds = module.Placement.CalculateBounds (door.Size);
            doorBounds.Min.x -= around;
            doorBounds.Max.x += around;
            doorBounds.Min.z -= onlyInExterior;
            doorBounds.Max.z += onlyInExterior;

            if (moduleBounds.Intersects (doorBounds))
                return false;
        }

        const int xMin = -2; // floor hole - cockpit
        const int xMax = 2; // floor hole - cockpit
        const int cockpitLength = 2;

        // Single-wagon ships skip this. Otherwise a centered area at the high-Z end is kept free
        // except in wagon 0, and one at the low-Z end except in the last wagon.
        if (WagonCount > 1)
        {
            if (segmentIndex != 0)
            {
                var frontCockpitBounds = new BoundsI (new Vector3I (gridSize.x / 2 + xMin, 0, gridSize.z - cockpitLength), new Vector3I (gridSize.x / 2 + xMax, 4, gridSize.z));

                if (moduleBounds.Intersects (frontCockpitBounds))
                    return false;
            }

            if (segmentIndex != (WagonCount - 1))
            {
                var rearCockpitBounds = new BoundsI (new Vector3I (gridSize.x / 2 + xMin, 0, 0), new Vector3I (gridSize.x / 2 + xMax, 4, cockpitLength));

                if (moduleBounds.Intersects (rearCockpitBounds))
                    return false;
            }
        }

        return true;
    }

    public static bool TryFindExternalPlacement (DataWagon wagon, ref GridPlacement placement, Vector3I gridSize, Vector3I moduleSize)
    {
        if (IsValidExternalPlacement (placement, gridSize, moduleSize) && IsAreaEmpty (wagon, placement, moduleSize))
            return true;

        // The search tries the base Z first, then base - 4i (clamped at 0) and base + 4i for i
        // from 1 to gridSize.z/4 - 1. When all fail, placement keeps the last Z tried.
        int baseZ = placement.Z;
        int iterations = (gridSize.z / 4);

        for (int i = 1; i < iterations; i++)
        {
            placement.Z = (byte)Mathf.Max (0, baseZ - (i * 4));

            if (IsValidExternalPlacement (placement, gridSize, moduleSize) && IsAreaEmpty (wagon, placement, moduleSize))
                return true;

            placement.Z = (byte)(baseZ + (i * 4));

            if (IsValidExternalPlacement (placement, gridSize, moduleSize) && IsAreaEmpty (wagon, placement, moduleSize))
                return true;
        }

        return false;
    }

    public static bool IsValidExternalPlacement (GridPlacement placement, Vector3I gridSize, Vector3I moduleSize)
    {
        // Rotation 0 anchors at low Z and rotation 2 at high Z; any other rotation is rejected.
        return placement.RotationY == 0 ? placement.Z >= 0 && placement.Z <= gridSize.z - moduleSize.z : placement.RotationY == 2 && placement.Z >= moduleSize.z && placement.Z <= gridSize.z;
    }

    public static bool IsAreaEmpty (DataWagon wagon, GridPlacement placement, Vector3I moduleSize)
    {
        // The new bounds are tested against every module in the wagon, exterior and interior
        // alike, using each module's prefab size for its stored variant.
        var bounds = placement.CalculateBounds (moduleSize);

        foreach (var module in wagon.Modules)
        {
            var prefab = module.Module.GetModulePrefab (module.ModuleVariant);

            if (bounds.Intersects (module.Placement.CalculateBounds (prefab.Size)))
                return false;
        }

        return true;
    }
}
