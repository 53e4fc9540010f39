using System;
using UnityEngine;

/// <summary>
/// Replaces ammo stats based on the power of the loaded energy cell.
/// </summary>
public class EnergyWeaponModification : WeaponModification
{
    [SerializeField]
    private Element[] m_elements = EmptyArray<Element>.Value;

    public override void Apply(ref AmmoStats stats)
    {
        if (stats.Item is EnergyCellDefinition cell && TryGetElementIndex(cell.Power, out var index))
        {
            stats = m_elements[index].Stats;
            stats.Item = cell;
        }
    }

    /// <summary>
    /// Finds the element with the highest required power level the cell satisfies.
    /// </summary>
    private bool TryGetElementIndex(float cellPower, out int index)
    {
        index = -1;
        float bestLevel = float.MinValue;
        for (int i = 0; i < m_elements.Length; i++)
        {
            float requiredLevel = m_elements[i].RequiredPowerLevel;
            if (cellPower >= requiredLevel && requiredLevel > bestLevel)
            {
                index = i;
                bestLevel = requiredLevel;
            }
        }
        return index >= 0;
    }

    [Serializable]
    private struct Element
    {
        public float RequiredPowerLevel;
        public AmmoStats Stats;
    }
}
