/*
 * Spawns debris objects for a drillship when this object is enabled on the network server. They
 * come from two sources: prefabs chosen by index from the drill currently fitted to the parent
 * drillship, then prefabs referenced directly on this component. An alternative trigger object
 * decides which set of indices and prefabs is used, depending on whether it is active in the
 * hierarchy. Each spawned part copies the parent's logo and is handed the drillship through
 * DrillshipTrashPart.OnSpawn.
 */
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Networking;

public class DrillshipTrash : MonoBehaviour
{
	[SerializeField]
	[Tooltip("Indices of prefab from TrainDrillItemDefinition.DrillPrefabTrashes to spawn")]
	private int[] m_drillTrashIndices = EmptyArray<int>.Value;

	[SerializeField]
	[Tooltip("Indices of prefab from TrainDrillItemDefinition.DrillPrefabTrashes to spawn (when alternative trigger is on)")]
	private int[] m_drillTrashIndicesAlternative = EmptyArray<int>.Value;

	[SerializeField]
	[Tooltip("Trash prefab")]
	private GameObject[] m_trash;

	[SerializeField]
	[Tooltip("Alternative trash prefab")]
	private GameObject[] m_alternativeTrash;

	[SerializeField]
	[Tooltip("When this object is active, alternative will be spawned")]
	private GameObject m_alternativeTrigger;

	public ArrayReader<int> DrillTrashIndices => m_drillTrashIndices;

	public ArrayReader<GameObject> TrashParts
	{
		get
		{
			// Uses the regular prefabs when no trigger is assigned or the trigger is inactive,
			// which is the same choice SpawnTrash makes.
			if (!(m_alternativeTrigger != null) || !m_alternativeTrigger.activeInHierarchy)
			{
				return m_trash;
			}
			return m_alternativeTrash;
		}
	}

	private void OnEnable()
	{
		if (NetworkServer.active)
		{
			SpawnTrash();
			// After the arrays are nulled, a later SpawnTrash (from re-enabling or the Authority
			// button) spawns only the index-based drill prefabs.
			m_trash = null;
			m_alternativeTrash = null;
		}
	}

	[Button(ButtonFlags.Authority, null, null, 48)]
	private void SpawnTrash()
	{
		DrillshipLogo logo = GetComponentInParent<DrillshipLogo>();
		Drillship drillship = GetComponentInParent<Drillship>();
		int[] drillTrashIndices = ((m_alternativeTrigger != null && m_alternativeTrigger.activeInHierarchy) ? m_drillTrashIndicesAlternative : m_drillTrashIndices);
		// The indices point into the drill definition held by the drillship's TrainUpgrades, so
		// the spawned debris follows the fitted drill.
		if (drillTrashIndices.Length != 0 && drillship.TryGetComponentSafe<TrainUpgrades>(out var upgrades))
		{
			foreach (int i in drillTrashIndices)
			{
				GameObject gameObject = upgrades.Drill.DrillPrefabTrashes.At(i);
				// Entries that come back null are skipped instead of being instantiated.
				if (gameObject != null)
				{
					SpawnTrashPart(logo, drillship, gameObject);
				}
			}
		}
		GameObject[] trashParts = ((m_alternativeTrigger != null && m_alternativeTrigger.activeInHierarchy) ? m_alternativeTrash : m_trash);
		if (trashParts != null)
		{
			foreach (GameObject trash in trashParts)
			{
				SpawnTrashPart(logo, drillship, trash);
			}
		}
	}

	private void SpawnTrashPart(DrillshipLogo logo, Drillship drillship, GameObject trash)
	{
		// The part is placed at this object's world position and rotation, with no parent.
		GameObject gameObject = Object.Instantiate(trash, base.transform.position, base.transform.rotation);
		// The logo is null when no ancestor has a DrillshipLogo; the part then keeps its own logo.
		if (logo != null && gameObject.TryGetComponentSafe<DrillshipLogo>(out var partLogo))
		{
			partLogo.SetLogo(logo.LogoResource, logo.UsesPlayerLogo);
		}
		if (gameObject.TryGetComponentSafe<DrillshipTrashPart>(out var trashPart))
		{
			trashPart.OnSpawn(drillship);
		}
	}
}
