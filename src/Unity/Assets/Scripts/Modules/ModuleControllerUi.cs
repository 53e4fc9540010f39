/*
 * Shows the changing indicator while the train's module group for the configured category is
 * deploying, polling the group every frame.
 */
using System.Linq;
using UnityEngine;

public class ModuleControllerUi : MonoBehaviour
{
	[NotNull]
	[SerializeField]
	[Tooltip("Lightbulb or other object active when modules are being deployed or packed")]
	private GameObject m_changing;

	[NotNull]
	[SerializeField]
	[Tooltip("Modules controlled by this controller")]
	private ModuleCategory m_moduleCategory;

	private TrainModuleGroup m_group;

	[Validate("ModuleControllerUi should be culled by CullDistanceBehaviour")]
	private bool IsPartOfCulling
	{
		get
		{
			// Valid only if a CullDistanceBehaviour on this object or on any parent, inactive ones
			// included, lists this component among its culled behaviours.
			if (GetComponents<CullDistanceBehaviour>().Union(GetComponentsInParent<CullDistanceBehaviour>(includeInactive: true)).Any((CullDistanceBehaviour s) => s.CulledBehaviour.Contains(this)))
			{
				return true;
			}
			return false;
		}
	}

	private void Awake()
	{
		m_group = TrainModuleGroupCache.Get(GetComponentInParent<TrainRuntime>(), m_moduleCategory);
	}

	private void Update()
	{
		bool isDeploying = m_group.IsDeploying;
		// Skips SetActive when the indicator already has the right state.
		if (m_changing.activeSelf != isDeploying)
		{
			m_changing.SetActive(isDeploying);
		}
	}
}
