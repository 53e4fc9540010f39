/*
 * Holds shared path settings and a calculation counter.
 */
using System;
using UnityEngine;

public static class NavMeshPaths
{
	public const float DestThreshold = 0.1f;

	public static float DestinationDiffCoeff = 0.01f;

	public static int MaximumPathCalculations = 2000000;

	public static float MinPathDelaySeconds = 0.5f;

	public static int PathCalculations;

	public static float DestinationDifferenceAt100m
	{
		get
		{
			return (float)Math.Round(Math.Sqrt(DestinationDiffCoeff) * 100.0, 1);
		}
		set
		{
			// Values below 0.1 are raised to 0.1, and the coefficient is stored squared. For
			// example, 5 gives (5/100)² = 0.0025, and the getter returns √0.0025 × 100 = 5.
			DestinationDiffCoeff = Math.Max(DestThreshold, value) / 100f;
			DestinationDiffCoeff *= DestinationDiffCoeff;
		}
	}
}
