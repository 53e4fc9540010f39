/*
 * A lead wagon that exposes its drill health and toggles two sets of parts. Single-wagon parts are
 * active only when the train has exactly one wagon, and corridor parts are active otherwise;
 * editor buttons apply either state by hand.
 */
using UnityEngine;

public class WagonFirst : Wagon
{
    [NotNull]
    [SerializeField]
    [Tooltip("Drill itself and it's health")]
    private DrillHealth m_drill = default;

    [NotNull]
    [SerializeField]
    [Tooltip("Parts which are visible when there's single wagon")]
    private Object[] m_singleWagonParts = default;

    [NotNull]
    [SerializeField]
    [Tooltip("Parts which are visible when there are more than one wagon")]
    private Object[] m_corridorWagonParts = default;

    public DrillHealth Drill => m_drill;

    public override void SwitchParts(int wagonIndex, int wagonCount)
    {
        // Base handling runs first, then the part set is chosen by wagon count alone, not by
        // index.
        base.SwitchParts(wagonIndex, wagonCount);
        SwitchParts(wagonCount == 1);
    }

    [Button(ButtonFlags.Animated, null, null, 30)]
    private void Editor_Single()
    {
        SwitchParts(true);
    }

    [Button(ButtonFlags.Animated, null, null, 36)]
    private void Editor_NotSingle()
    {
        SwitchParts(false);
    }

    private void SwitchParts(bool singleWagon)
    {
        Extensions.SetActive(m_singleWagonParts, singleWagon);
        Extensions.SetActive(m_corridorWagonParts, !singleWagon);
    }
}
