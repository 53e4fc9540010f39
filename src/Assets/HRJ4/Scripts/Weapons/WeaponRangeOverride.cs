using UnityEngine;

/// <summary>
/// Overrides weapon effective range and range.
/// </summary>
public class WeaponRangeOverride : WeaponModification
{
    public float EffectiveRange = 10f;
    public float Range = 20f;

    private void Start()
    {
        // do not disable component
        // instead, weapon should be configured so that modifications can be attached at start or can be modified later
    }

    public override void Apply(ref AmmoStats stats)
    {
        stats.EffectiveRange = EffectiveRange;
        stats.Range = Range;
    }
}
