/*
 * Listens to the beam weapon's events while AllTeslaTargetsHit is incomplete. When the
 * authoritative copy fires with BeamCount equal to TargetCount, it completes the achievement and
 * disables itself, which unsubscribes in OnDisable.
 */
using UnityEngine;

public class TeslaCannonAchievement : MonoBehaviour
{
    [SerializeField]
    [NotNull]
    private WeaponReceiverBeam m_weaponRecieverBeam;

    private void OnEnable()
    {
        var thisAchievement = Achievements.AllTeslaTargetsHit;

        if (!thisAchievement.IsCompleted)
        {
            m_weaponRecieverBeam.Weapon.Event += TriggerAchievement;
        }
        else
        {
            // Disabling here also runs OnDisable, which removes a handler that was never added.
            enabled = false;
        }
    }

    private void OnDisable()
    {
        m_weaponRecieverBeam.Weapon.Event -= TriggerAchievement;
    }

    private void TriggerAchievement(WeaponEventKind eventType, ref AmmoStats stats)
    {
        // Only the copy with authority can complete the achievement, so other clients ignore the
        // event.
        if(!m_weaponRecieverBeam.Weapon.hasAuthority)
            return;
        
        if (eventType == WeaponEventKind.Fire
            && m_weaponRecieverBeam.BeamCount == m_weaponRecieverBeam.TargetCount)
        {
            Achievements.AllTeslaTargetsHit.SetCompleted();
            enabled = false;
        }
    }
}
