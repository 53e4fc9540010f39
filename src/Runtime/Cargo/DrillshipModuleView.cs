/*
 * Holds the references a drillship module's UI reads: the grid module, plus optional health,
 * packing, active-users and destroyed-state components, and an optional override UI prefab. Reset
 * fills each reference from a component on the same GameObject and leaves it null where none
 * exists. ValidatePrefab checks that the override prefab's blocks are compatible with this
 * component's actual type.
 */
using System.Linq;
using UnityEngine;

public class DrillshipModuleView : MonoBehaviour
{
	[UnityEngine.SerializeField]
	private DrillshipModuleViewUi m_overrideUiPrefab;

	[NotNullAttribute]
	[UnityEngine.SerializeField]
	private GridModule m_module;

	[OptionalAttribute]
	[UnityEngine.SerializeField]
	private DrillshipObjectHealth m_health;

	[OptionalAttribute]
	[UnityEngine.SerializeField]
	private PackModuleUseTarget m_packableModule;

	[OptionalAttribute]
	[UnityEngine.SerializeField]
	private ActiveUsers m_activeUsers;

	[OptionalAttribute]
	[UnityEngine.SerializeField]
	private DestroyedModule m_destroyedModule;

	public DrillshipModuleViewUi OverrideUiPrefab => m_overrideUiPrefab;

	public GridModule Module => m_module;

	public DrillshipObjectHealth Health => m_health;

	public PackModuleUseTarget PackableModule => m_packableModule;

	public ActiveUsers ActiveUsers => m_activeUsers;

	public DestroyedModule DestroyedModule => m_destroyedModule;

	public virtual void Reset()
	{
		TryGetComponent<GridModule>(out m_module);
		TryGetComponent<DrillshipObjectHealth>(out m_health);
		TryGetComponent<PackModuleUseTarget>(out m_packableModule);
		TryGetComponent<ActiveUsers>(out m_activeUsers);
		TryGetComponent<DestroyedModule>(out m_destroyedModule);
	}

	[ValidateAttribute]
	protected ValidationErrors ValidatePrefab()
	{
		// Without an override prefab there is nothing to check.
		if ((bool)m_overrideUiPrefab)
		{
			// Only the first non-null RequiredViewComponent among the prefab's blocks is checked.
			// For example, if a ModuleBlockDroneUi is the first block with a requirement, the
			// required type is DrillshipDroneView.
			System.Type type = (from s in m_overrideUiPrefab.Blocks.Select((ModuleBlockUi s) => s.RequiredViewComponent)
				where s != null
				select s).FirstOrDefault();
			// GetType gives the runtime type, so a DrillshipDroneView passes a DrillshipDroneView
			// requirement while a plain DrillshipModuleView returns the error below.
			if (type != null && !GetType().Is(type))
			{
				return "Override UI prefab requires this component to have type " + type.Name;
			}
		}
		return ValidationErrors.None;
	}
}
