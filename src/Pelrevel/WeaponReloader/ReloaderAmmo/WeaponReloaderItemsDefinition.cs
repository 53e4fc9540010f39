/*
 * Asset listing the ammo item types a multi-item reloader accepts and its HUD format.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Game/Weapons/Items Reloader")]
public class WeaponReloaderItemsDefinition : Definition
{
    public ItemDefinition[] Ammunition = EmptyArray<ItemDefinition>.Value;
    [Tooltip("Ammo display format for HUD")] public string DisplayFormat = "{0} <size=72%>/ {1}</size>";
}
