/*
 * Shows a deposit's size by choosing one mesh part from its yield: the chosen part's mesh goes
 * into the MeshFilter and only its collider stays enabled. Parts are ordered by rising MinYield,
 * and the chosen part is the last one whose MinYield is below the yield. Preview lets the
 * inspector step through the parts as a 0 to 1 slider.
 */
using System;
using System.Linq;
using UnityEngine;

public class DepositMeshes : DepositVisuals
{
	[Serializable]
	public struct Part
	{
		[Tooltip("Minimum yield when part is active")]
		public float MinYield;
		[Tooltip("Collider for this part"), NotNull]
		public Collider Collider;
		[Tooltip("Mesh for this part"), NotNull]
		public Mesh Mesh;

		public bool IsActive => Collider != null && Collider.enabled;
	}

	[NotNull]
	[SerializeField, Tooltip("Filter which gets assigned the mesh")]
	private MeshFilter m_meshFilter;
	[SerializeField]
	private Part[] m_parts = EmptyArray<Part>.Value;
	public ArrayReader<Part> Parts
	{
		get => m_parts;
		set => m_parts = value.ToArray();
	}

	[Validate("At least one part must be defined")]
	protected bool HasParts => m_parts.Length != 0;
	[Validate("Largest part must be enabled for proper NavMesh generation")]
	protected bool IsLargestPartEnabled => Application.isPlaying || m_parts.Length == 0 || m_parts[^1].IsActive;
	[Validate("Parts must be sorted by MinYield from smallest to largest")]
	protected bool ArePartsSorted => Enumerable.Range(1, Mathf.Max(m_parts.Length - 1, 0)).All(i => m_parts[i].MinYield > m_parts[i - 1].MinYield);


	[Slider(0.0, 1.0, 54)]
	private float Preview
	{
		// Example with 4 parts: active index 1 reads as 0.5, and setting 0.5 gives 2 - 1 = 1
		// again; 0 maps to -1, meaning no part.
		get => (FindActivePartIndex() + 1) / (float)m_parts.Length;
		set => SetActivePart(Mathf.Clamp(Mathf.RoundToInt(value * m_parts.Length) - 1, -1, m_parts.Length - 1));
	}

	private void Reset()
	{
		TryGetComponent(out m_meshFilter);
	}

	public int FindActivePartIndex()
	{
		for (int i = 0; i < m_parts.Length; i++)
		{
			if (m_parts[i].Collider.enabled)
			{
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// Scans from the largest part down. With MinYield 0, 10 and 50, a yield of 30 gives index 1,
	/// and a yield of 0 gives -1, which clears the mesh and disables every collider.
	/// </summary>
	public int FindPartIndex(int depositYield)
	{
		for (int i = m_parts.Length - 1; i >= 0; i--)
		{
			if (depositYield > m_parts[i].MinYield)
			{
				return i;
			}
		}
		return -1;
	}

	public void SetYield(int depositYield)
	{
		SetActivePart(FindPartIndex(depositYield));
	}

	private void SetActivePart(int partIndex)
	{
		m_meshFilter.mesh = partIndex >= 0 ? m_parts[partIndex].Mesh : null;
		for (int i = 0; i < m_parts.Length; i++)
		{
			m_parts[i].Collider.enabled = partIndex == i;
		}
	}

	public override void OnDepositChanged(DepositLocation deposit)
	{
		SetYield(deposit.Yield);
	}
}
