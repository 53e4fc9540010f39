/*
 * Walks a detector's target pairs and yields only those that pass the pair's visibility test. Each
 * yielded element carries its target component and, when the pair has one, its raycast hit. The
 * type is both enumerator and enumerable, so foreach uses it directly as a value type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Unity.Collections;
using Unity.Mathematics;
using UnityEngine;

public struct DetectorTargetEnumerator : IEnumerator<DetectorTargetEnumerator.Element>, IEnumerator, IDisposable, IEnumerable<DetectorTargetEnumerator.Element>, IEnumerable
{
	public struct Element
	{
		public DetectorJobs.TargetPair Pair;

		public Component Target;

		public RaycastHit Hit;
	}

	private readonly float3 m_detectorPosition;

	private readonly NativeArray<DetectorJobs.TargetPair> m_targets;

	private readonly NativeArray<RaycastHit> m_raycasts;

	private Element m_current;

	private int m_index;

	public Element Current => m_current;

	object IEnumerator.Current => Current;

	public DetectorTargetEnumerator(float3 detectorPosition, NativeArray<DetectorJobs.TargetPair> targets, NativeArray<RaycastHit> raycasts)
	{
		m_detectorPosition = detectorPosition;
		m_targets = targets;
		m_raycasts = raycasts;
		m_current = default(Element);
		// Starts before the first element because MoveNext increments before reading.
		m_index = -1;
	}

	public bool MoveNext()
	{
		while (++m_index < m_targets.Length)
		{
			m_current.Pair = m_targets[m_index];
			// A negative CastIndex means the pair has no raycast, so Hit is left default. Example:
			// CastIndex 2 reads m_raycasts[2].
			m_current.Hit = ((m_current.Pair.CastIndex >= 0) ? m_raycasts[m_current.Pair.CastIndex] : default(RaycastHit));
			m_current.Target = m_current.Pair.Target;
			// Pairs that fail the test are skipped, and the loop moves on to the next index.
			if (m_current.Pair.IsTargetVisible(m_detectorPosition, m_current.Target, in m_current.Hit))
			{
				return true;
			}
		}
		// Cleared at the end so Current does not keep the last pair that was checked.
		m_current = default(Element);
		return false;
	}

	void IEnumerator.Reset()
	{
		m_current = default(Element);
		m_index = -1;
	}

	/// <summary>
	/// Nothing is released here, and the arrays passed in are not disposed by this type.
	/// </summary>
	void IDisposable.Dispose()
	{
	}

	public DetectorTargetEnumerator GetEnumerator()
	{
		// Returns a copy, so iterating it leaves this instance's position unchanged.
		return this;
	}

	IEnumerator<Element> IEnumerable<Element>.GetEnumerator()
	{
		return GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return GetEnumerator();
	}
}
