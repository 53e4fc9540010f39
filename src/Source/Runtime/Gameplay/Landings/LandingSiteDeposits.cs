/*
 * Holds a landing site's deposit locations, kept sorted by ore asset id so LandingSiteDepositCache
 * can slice them into one contiguous run per ore. Validation sorts the array when fixes are
 * applied and otherwise reports unsorted data. CalculateYield sums the rounded current yield,
 * definition yield and deviation over any set of deposits.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Data holder for deposit locations grouped by ores.
/// </summary>
[ValidateComponent(typeof(LandingSiteDepositCache)), ValidateComponent(typeof(LandingSite))]
public class LandingSiteDeposits : MonoBehaviour
{
	[SerializeField, NotNull]
	[Tooltip("Deposits belonging to this landing site")]
	private DepositLocationSurface[] m_deposits = EmptyArray<DepositLocationSurface>.Value;

	private static readonly FunctorComparer<DepositLocationSurface> m_comparer = new FunctorComparer<DepositLocationSurface>((a, b) => a.Ore.AssetId.CompareTo(b.Ore.AssetId));

	public ArrayReader<DepositLocationSurface> Deposits => m_deposits;

	[Validate]
	[UsedImplicitly]
	private ValidationErrors ValidateSorted()
	{
		if (ValidateAttribute.ApplyFix)
		{
			System.Array.Sort(m_deposits, m_comparer);
			return ValidationErrors.None;
		}
		else
		{
			if (!m_deposits.IsSorted(m_comparer))
			{
				return ValidationErrors.Create("Deposits must be sorted by ore");
			}
			return ValidationErrors.None;
		}
	}

	public static void CalculateYield(IEnumerable<DepositLocationSurface> deposits, out int current, out int mean, out int dev)
	{
		current = 0;
		mean = 0;
		dev = 0;
		foreach (DepositLocationSurface deposit in deposits)
		{
			// Each term is rounded before it is added, so yields of 1.4 and 1.4 total 2 rather
			// than 3. The deviation result is a plain sum of the per-deposit deviations.
			current += Mathf.RoundToInt(deposit.Yield);
			mean += Mathf.RoundToInt(deposit.Definition.Yield);
			dev += Mathf.RoundToInt(deposit.Definition.YieldDeviation);
		}
	}
}
