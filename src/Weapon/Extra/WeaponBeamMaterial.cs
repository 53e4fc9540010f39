/*
 * Line renderers switch to the beam material of an energy cell when a handled weapon event carries
 * one. For any other item, each renderer goes back to the shared material it had at Awake. The
 * renderers are only reassigned when the chosen material changes.
 */
using Rock.Attributes;
using UnityEngine;

/// <summary>
/// Assign material to object with additional ammo stats, e.g. energy cell assigns a custom beam material
/// </summary>
public class WeaponBeamMaterial : WeaponEventReceiver
{
    [NotNull, SerializeField]
    private LineRenderer[] m_renderers = EmptyArray<LineRenderer>.Value;

    private Material[] m_defaultMaterials;
    private Material m_material;

    #region Unity lifecycle

    protected override void Awake() 
    {
        // The defaults are captured before base.Awake, indexed the same way as m_renderers, so
        // slot i can be restored later.
        m_defaultMaterials = ArrayHelper.Select(m_renderers, s => s.sharedMaterial);
        base.Awake(); 
    }

    #endregion

    protected override void OnEvent(WeaponEventKind eventType, ref AmmoStats stats)
    {
        var material = stats.Item is EnergyCellDefinition energyCell ? energyCell.BeamMaterial : null;
        if (m_material != material)
        {
            m_material = material;
            for (int i = 0; i < m_renderers.Length; i++)
                m_renderers[i].sharedMaterial = m_material ?? m_defaultMaterials[i];
        }
    }
}
