/*
 * Keeps a weapon reloader's loaded ammo in sync by writing it out explicitly. The network path
 * sends the ammo definition and count, and the receiver applies them through SetLoadedAmmo. Any
 * loaded-ammo change marks every dirty bit, so the next sync carries the new pair. Save and Load
 * copy the same pair to and from the persistent cargo data.
 */
using UnityEngine;
using Unity.Mathematics;
using UnityEngine.Networking;

public class WeaponReloaderSyncExplicit : WeaponReloaderSync, IPersistentBehaviour<DataWeaponReloaderOnlineCargo>
{
    public override bool OnSerialize(NetworkWriter writer, bool initialState)
    {
        writer.SerializeDefinition(Reloader.LoadedAmmoItem);
        writer.WritePackedUInt32((uint)Reloader.LoadedAmmoAmount);
        // Returning true reports that data was written, so the full state goes out on every sync.
        return true;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        // A definition that is not an ItemDefinition becomes null here, which SetLoadedAmmo
        // receives as "no ammo".
        var ammo = reader.DeserializeDefinition() as ItemDefinition;
        var amount = (int)reader.ReadPackedUInt32();
        Reloader.SetLoadedAmmo(ammo, amount);
    }

    public override void OnLoadedAmmoChanged(ItemDefinition ammo, int amount)
    {
        SetDirtyBit(uint.MaxValue);
    }

    void IPersistentBehaviourBase<DataWeaponReloaderOnlineCargo>.Save(DataWeaponReloaderOnlineCargo data)
    {
        data.LoadedAmmo = Reloader.LoadedAmmoItem;
        data.LoadedBulletCount = Reloader.LoadedAmmoAmount;
    }

    void IPersistentBehaviour<DataWeaponReloaderOnlineCargo>.Load(DataWeaponReloaderOnlineCargo data)
    {
        Reloader.SetLoadedAmmo(data.LoadedAmmo, data.LoadedBulletCount);
    }
}
