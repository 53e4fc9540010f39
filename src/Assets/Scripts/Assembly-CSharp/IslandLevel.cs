/*
 * Names one island level and gives the zone layers that belong to it.
 */
using UnityEngine;

public class IslandLevel : MonoBehaviour
{
	[SerializeField]
	private string m_name;

	public string Name => m_name;

	public LayerMask ZoneMask => m_zoneMask;

	[SerializeField]
	private LayerMask m_zoneMask = 0;
}
