/*
 * Shows deposit size by turning on each part whose yield range holds the current yield, with
 * MinYield exclusive and MaxYield inclusive. Parts with overlapping ranges can be on together.
 */
using System;
using System.Linq;
using UnityEngine;

public class DepositPrefab : DepositVisuals
{
	[Serializable]
	public struct Part
	{
		[Tooltip("Object which represents part of deposit"), NotNull]
		public GameObject GameObject;
		[Tooltip("Minimum yield when is part visible")]
		public float MinYield;
		[Tooltip("Maximum yield when is part visible")]
		public float MaxYield;
	}
	public ArrayReader<Part> Parts => m_parts;
	[SerializeField, Tooltip("Definition of parts which are visible based on yield")]
	private Part[] m_parts = EmptyArray<Part>.Value;

	[Validate("DepositPrefab parts must be all enabled for proper NavMesh generation")]
	protected bool HasPartsEnabled => m_parts.All(s => s.GameObject.activeSelf);

	[Validate("DepositPrefab.parent must be DepositLocationSurface")]
	protected bool IsDepositPrefabChild => transform.parent.TryGetComponentSafe(out DepositLocationSurface _);

	public override void OnDepositChanged(DepositLocation deposit)
	{
		// Only the deposit that is this object's direct parent drives its parts; a call from any
		// other deposit does nothing.
		if (transform.parent != deposit.transform)
		{
			return;
		}

		foreach (var part in m_parts)
		{
			// Example: a part with MinYield 0 and MaxYield 50 shows for yields 1 to 50 and hides
			// at 0.
			part.GameObject.SetActive(deposit.Yield > part.MinYield && deposit.Yield <= part.MaxYield);
		}
	}
}
