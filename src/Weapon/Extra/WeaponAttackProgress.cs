/*
 * Shows a progress window while the weapon attacks, opening it at zero on an attack event for the
 * local wielder or the cooldown trigger's local target, then filling it each frame from elapsed
 * time over delay.
 */
using System;
using Rock.Attributes;
using UnityEngine;

public class WeaponAttackProgress : WeaponEventReceiver
{
    [NotNull, SerializeField]
    private ProgressWindowUi m_progressTemplate;

    private ProgressWindowHelper m_progress;
    private WeaponTriggerCooldown m_trigger;

    #region Unity lifecycle

    protected override void Awake()
    {
        base.Awake();
        // Null for any other trigger type, so Update then only hides the window.
        m_trigger = Weapon.Trigger as WeaponTriggerCooldown;
    }

    protected override void OnDisable()
    {
        m_progress.Hide();
        base.OnDisable();
    }

    private void OnDestroy()
    {
        m_progress.Destroy();
    }

    private void Update()
    {
        // Example: an ElapsedTime of 0.5 and a Delay of 2 give 0.25, and the clamp holds any
        // overrun at 1.
        if (Weapon.Trigger.IsAttacking && m_trigger != null)
            m_progress.Progress = Mathf.Clamp01(m_trigger.ElapsedTime / m_trigger.Delay);
        else
            m_progress.Hide();
    }

    #endregion

    protected override void OnEvent(WeaponEventKind eventType, ref AmmoStats stats)
    {
        if (eventType == WeaponEventKind.Attack && (Weapon.IsLocallyActive || (m_trigger != null && m_trigger.Target == Player.Local)))
        {
            m_progress.Show(m_progressTemplate, 0);
        }
    }
}
