/*
 * Health for a packable module that adds its own armor to the base armor, but only while the
 * module is Closed.
 */
using System;
using UnityEngine;

public class PackableModuleHealth : DrillshipObjectHealth
{
    [NotNull] [SerializeField] [ValidateComponents]
    private Packable m_module;

    [SerializeField] [Tooltip("Damage reduction"), Range(0, 1)]
    private float m_armor;

    public float Armor => m_armor;

    public override float EffectiveArmor =>
        CombineArmor(base.EffectiveArmor, m_module.CurrentState == PackableState.Closed ? m_armor : 0);

    protected override void GetStats(PropertySet result)
    {
        base.GetStats(result);

        // The reported stat is the configured packed armor, whatever the module's current state.
        result.Set(DynamicStats.Instance.PackedArmor, m_armor);
    }
}
