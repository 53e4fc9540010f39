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
			m_trash = null;
			m_alternativeTrash = null;
		}
	}

	[Button(ButtonFlags.Authority, null, null, 48)]
	private void SpawnTrash()
	{
		DrillshipLogo componentInParent = GetComponentInParent<DrillshipLogo>();
		Drillship componentInParent2 = GetComponentInParent<Drillship>();
		int[] array = ((m_alternativeTrigger != null && m_alternativeTrigger.activeInHierarchy) ? m_drillTrashIndicesAlternative : m_drillTrashIndices);
		if (array.Length != 0 && componentInParent2.TryGetComponentSafe<TrainUpgrades>(out var component))
		{
			int[] array2 = array;
			foreach (int i in array2)
			{
				GameObject gameObject = component.Drill.DrillPrefabTrashes.At(i);
				if (gameObject != null)
				{
					SpawnTrashPart(componentInParent, componentInParent2, gameObject);
				}
			}
		}
		GameObject[] array3 = ((m_alternativeTrigger != null && m_alternativeTrigger.activeInHierarchy) ? m_alternativeTrash : m_trash);
		if (array3 != null)
		{
			GameObject[] array4 = array3;
			foreach (GameObject trash in array4)
			{
				SpawnTrashPart(componentInParent, componentInParent2, trash);
			}
		}
	}

	private void SpawnTrashPart(DrillshipLogo logo, Drillship drillship, GameObject trash)
	{
		GameObject gameObject = Object.Instantiate(trash, base.transform.position, base.transform.rotation);
		if (logo != null && gameObject.TryGetComponentSafe<DrillshipLogo>(out var component))
		{
			component.SetLogo(logo.LogoResource, logo.UsesPlayerLogo);
		}
		if (gameObject.TryGetComponentSafe<DrillshipTrashPart>(out var component2))
		{
			component2.OnSpawn(drillship);
		}
	}
}
