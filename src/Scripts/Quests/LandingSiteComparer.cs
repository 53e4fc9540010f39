/*
 * Sorts landing sites by squared distance from ReferencePosition, nearest first; Math.Sign turns
 * the float difference into -1, 0 or 1.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class LandingSiteComparer : IComparer<LandingSite>
{
	private Vector3 m_referencePosition;

	public Vector3 ReferencePosition { set { m_referencePosition = value; } }

	int IComparer<LandingSite>.Compare(LandingSite x, LandingSite y)
	{
		var mag_a = (x.transform.position - m_referencePosition).sqrMagnitude;
		var mag_b = (y.transform.position - m_referencePosition).sqrMagnitude;

		return Math.Sign(mag_a - mag_b);
	}
}
