/*
 * Tool item definition for a multi-use coffee cup with a timed buff. GetStats appends the use
 * count and buff duration after the base tool stats.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Items/Coffee Cup Item")]
public class CoffeeCupItemDefinition : ToolItemDefinition
{
	[SerializeField, Tooltip("How many uses the coffee cup has")]
	private int m_maxUses = 5;
	[SerializeField, Tooltip("Duration of the buff")]
	private float m_buffLength = 0;

	public int MaxUses => m_maxUses;
	public float BuffLength => m_buffLength;

	public override void GetStats(PropertySet result)
	{
		base.GetStats(result);
		result.Set(RuntimeAssetCache<DynamicStats>.Instance.MaxUses, m_maxUses);
		result.Set(RuntimeAssetCache<DynamicStats>.Instance.BuffLength, m_buffLength);
	}
}
