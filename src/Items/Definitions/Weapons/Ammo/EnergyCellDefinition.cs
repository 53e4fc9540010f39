using UnityEngine;

/// <summary>Energy cell loaded into energy weapons: its power picks the weapon's stats (EnergyWeaponModification) and it may color the beam.</summary>
[CreateAssetMenu(menuName = "Game/Weapons/Energy cell definition", fileName = "EnergyCellDefinition")]
public class EnergyCellDefinition : ItemDefinition
{
    [Tooltip("Power level of the cell, compared with the levels the weapon requires")]
    public float Power;

    [Tooltip("Material of the beam fired with this cell, the weapon's own when empty")]
    public Material BeamMaterial;
}
