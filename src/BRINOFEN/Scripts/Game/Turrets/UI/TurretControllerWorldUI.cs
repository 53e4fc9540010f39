/*
 * Each frame, picks a turret to show and lights an emissive bulb with a material for that turret's
 * state, while showing the icon of the grid module the turret belongs to.
 */
using UnityEngine;

/// <summary>
/// World space object indicating the train is controlling or has the active turret.
/// </summary>
public class TurretControllerWorldUI : MonoBehaviour
{
    [NotNull, SerializeField] private TurretController m_turretController;
    [NotNull, SerializeField] private SpriteRenderer m_icon;
    [NotNull, SerializeField] private MeshRenderer m_emissiveBulb;

    [Header("Materials")]
    [NotNull, SerializeField] private Material m_remoteControlled;
    [NotNull, SerializeField] private Material m_hasTarget;
    [NotNull, SerializeField] private Material m_active;

    private GridModule m_module;

    private void Update()
    {
        // Prefers the active turret and falls back to the saved one only when no turret is active
        // but one is saved; with neither, t is the missing active turret.
        Turret t = m_turretController.ActiveTurret || !m_turretController.SavedTurret
            ? m_turretController.ActiveTurret
            : m_turretController.SavedTurret;
        var material = GetMaterial(t);
        m_emissiveBulb.material = material;
        // A null material, meaning no turret or a disabled one, hides the bulb.
        m_emissiveBulb.enabled = material != null;
        m_icon.sprite = t.TryCacheComponentSafe(ref m_module) ? m_module.Item.GetIcon() : null;
    }

    /// <summary>
    /// Priority order: remote control wins over having a target, which wins over plain active.
    /// </summary>
    private Material GetMaterial(Turret turret)
    {
        if (turret == null || turret.enabled == false)
            return null;

        if (turret.RemoteControlled)
            return m_remoteControlled;

        if (turret.HasTarget)
            return m_hasTarget;

        return m_active;
    }
}
