using UnityEngine;

/// <summary>A stat of items (damage, capacity, charge...); the primary stat with the highest priority is shown on the slot.</summary>
[CreateAssetMenu(menuName = "Items/Item Stat")]
public class ItemStat : Property
{
    [SerializeField, Tooltip("Shown on inventory slots")] private bool m_isPrimary;
    [SerializeField, Tooltip("Highest priority primary stat is shown")] private float m_priority;

    public bool IsPrimary => m_isPrimary;
    public float Priority => m_priority;
}
