using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Controls a second alternative input mode, which is charging the weapon.
/// Input control will stay on until charging button is released.
/// </summary>
public class WeaponInputCharge : MonoBehaviour
{
#pragma warning disable 0169, 0414
    [NotNull, SerializeField]
    private WeaponTrigger m_trigger = null;
#pragma warning restore 0169, 0414

    private void Update()
    {
        // for local player:
        // FixedUpdate is run before (not necessarily immediately) the state changes, which gives the effect of visibly skipping the first FixedUpdate 
        // as if player was still not charging, even though player pressed the button long before. Using regular update solves this problem,
        // as all the necessary checks are done right after input is collected. Using late update or fixed update also works.

        // for dedicated server:
        // with updates higher than Time.fixedDeltaTime collected inputs must be used, they can not be retrieved fast enough
        if (NetworkServer.active || m_trigger.hasAuthority)
        {
            m_trigger.IsCharging = m_trigger.Input.AltFiring;
        }
    }
}
