/*
 * Data component recording a weapon's loaded ammo as one integer count.
 */
using UnityEngine;

public class DataActiveWeaponAmmoCount : DataComponent
{
    public int LoadedAmmoAmount;
}
