using UnityEngine;

/// <summary>Parameters of an AI drillship built by the <see cref="DrillshipGenerator"/>.</summary>
[CreateAssetMenu(menuName = "Game/Drillship definition")]
public class DrillshipDefinition : Definition
{
    public int SegmentCount = 1;
    [Tooltip("Tier of the factory, cargo and power modules")]
    public int Tier = 1;
    [Range(0f, 1f), Tooltip("0 = many doors, no turrets, 1 = turrets everywhere")]
    public float Defense = 0.5f;
    [Tooltip("Factory type with the most modules, none when empty")]
    public FactoryType PrimaryType;
    public ResourceDefinition Logo;
    [Tooltip("Core, drill, engine, hull, tracks and other upgrades")]
    public ItemDefinition[] Upgrades = EmptyArray<ItemDefinition>.Value;
    public DrillshipCrewDefinition Crew;
    [Tooltip("Loot of the chests, one chosen for each")]
    public LootDefinition[] ChestLoot = EmptyArray<LootDefinition>.Value;
    [Tooltip("Loot of the cargo modules, one chosen for each")]
    public LootDefinition[] CargoLoot = EmptyArray<LootDefinition>.Value;
}
