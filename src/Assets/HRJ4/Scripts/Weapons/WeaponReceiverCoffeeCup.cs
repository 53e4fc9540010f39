/*
 * Weapon receiver that always hits its own user. Firing a coffee cup item raises a speed buff for
 * the item's buff length and then unequips the tool.
 */
using UnityEngine;

public class WeaponReceiverCoffeeCup : WeaponReceiver
{
    public override bool HitTest(in AmmoStats stats, out HitData hit)
    {
        HitHelper.SelfHit(Weapon, stats, out hit);
        return true;
    }

    protected override void OnFireInternal(in AmmoStats stats)
    {
        HitHelper.SelfHit(Weapon, stats, out HitData hit);

        // Items that are not coffee cup definitions fire without a buff and stay equipped.
        if (stats.Item.TryCast<ItemDefinition, CoffeeCupItemDefinition>(out CoffeeCupItemDefinition config))
        {
            hit.Root.Raise(new SpeedBuffEvent(config.BuffLength));

            // unequip coffee cup after use
            if (Weapon.User.TryGetComponent(out Tools tools))
            {
                // Passing null deactivates the current tool.
                tools.ActivateTool(null);
            }
        }
    }
}
