/*
 * Data component storing the ammo item and bullet count a reloader has loaded.
 */
using UnityEngine;

public class DataWeaponReloaderOnlineCargo : DataComponent
{
    public ItemDefinition LoadedAmmo;

    public int LoadedBulletCount;
}
