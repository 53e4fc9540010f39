/*
 * Data component storing the energy amount loaded into a weapon reloader.
 */
using UnityEngine;

public class DataWeaponReloaderDrillshipEnergy : DataComponent
{
    public int LoadedEnergy;
}
