/*
 * Networked use target that deploys or packs the drillship's modules belonging to one category. A
 * static constructor builds one shared condition list: component active, user within 15 units of
 * DistanceFrom, and crew access. It binds eight named actions to that list, each calling the
 * matching public method. Awake finds the parent drillship, its optional crew and a cached module
 * group. The Deploy methods scan the drillship's modules, treat each module item's index in the
 * category's Modules array as its order, and change PackableModule target states.
 */
using UnityEngine;

public class ModuleController : NetworkActionBehaviour
{
	private static UseConditionList<ModuleController> m_conditions;

	private static UseActionList<ModuleController> m_actions;

	[NotNull]
	[SerializeField]
	[Tooltip("Modules controlled by this controller")]
	private ModuleCategory m_moduleCategory;

	[SerializeField]
	private Transform m_distanceFrom;

	private Drillship m_drillship;

	private TrainCrew m_crew;

	private TrainModuleGroup m_group;

	public ModuleCategory Category => m_moduleCategory;

	public override UseActionList Actions => m_actions.With(this);

	/// <summary>
	/// Falls back to this object's transform when no override is assigned; the IsNear condition
	/// measures the user's distance from it.
	/// </summary>
	public Transform DistanceFrom
	{
		get
		{
			if (!(m_distanceFrom != null))
			{
				return base.transform;
			}
			return m_distanceFrom;
		}
	}

	static ModuleController()
	{
		UseConditionList<ModuleController> useConditionList = new UseConditionList<ModuleController>();
		useConditionList.Add(UseConditions.IsComponentActive);
		useConditionList.Add(UseConditions.IsNear(15f, (ModuleController x) => x.DistanceFrom));
		// Users pass when the drillship has no crew component; otherwise the crew decides for the
		// current user, and a refusal posts a HUD notification.
		useConditionList.Add("HasAccess", UseConditionMode.Access, (ModuleController x) => x.m_crew == null || x.m_crew.CanUse(CurrentUserContext.Current), delegate
		{
			HudNotifications.Add("CannotDeployNoAccess");
		});
		m_conditions = useConditionList;
		m_actions = new UseActionList<ModuleController>
		{
			{
				"DeployAddFirst",
				m_conditions,
				delegate(ModuleController s)
				{
					s.DeployAddFirst();
				}
			},
			{
				"DeployAddLast",
				m_conditions,
				delegate(ModuleController s)
				{
					s.DeployAddLast();
				}
			},
			{
				"DeployFirst",
				m_conditions,
				delegate(ModuleController s)
				{
					s.DeployFirst();
				}
			},
			{
				"DeployLast",
				m_conditions,
				delegate(ModuleController s)
				{
					s.DeployLast();
				}
			},
			{
				"DeployNone",
				m_conditions,
				delegate(ModuleController s)
				{
					s.DeployNone();
				}
			},
			{
				"DeployRemoveFirst",
				m_conditions,
				delegate(ModuleController s)
				{
					s.DeployRemoveFirst();
				}
			},
			{
				"DeployRemoveLast",
				m_conditions,
				delegate(ModuleController s)
				{
					s.DeployRemoveLast();
				}
			},
			{
				"DeployAll",
				m_conditions,
				delegate(ModuleController s)
				{
					s.DeployAll();
				}
			}
		};
	}

	private void Awake()
	{
		m_drillship = GetComponentInParent<Drillship>();
		m_crew = m_drillship.TryGetComponentSafe<TrainCrew>();
		m_group = TrainModuleGroupCache.Get(m_drillship.GetComponent<TrainRuntime>(), m_moduleCategory);
	}

	public void DeployAddFirst()
	{
		SwitchNext(first: true, deploy: true);
	}

	public void DeployAddLast()
	{
		SwitchNext(first: false, deploy: true);
	}

	public void DeployRemoveFirst()
	{
		SwitchNext(first: true, deploy: false);
	}

	public void DeployRemoveLast()
	{
		SwitchNext(first: false, deploy: false);
	}

	/// <summary>
	/// Changes at most one module per call. With first, the lowest category index wins, otherwise
	/// the highest. When deploying, only modules whose target is Closed are candidates; when
	/// packing, only those whose target is not Closed. Example: modules at indices 0 and 2, both
	/// closed, so DeployAddLast deploys index 2.
	/// </summary>
	private void SwitchNext(bool first, bool deploy)
	{
		// Sentinels of int.MaxValue and -1 let any valid index win on the first match.
		int bestIndex = (first ? int.MaxValue : (-1));
		PackableModule packableModule = null;
		foreach (GridModule module in m_drillship.GetModules())
		{
			int index = System.Array.IndexOf(m_moduleCategory.Modules, module.Item);
			if (index < 0)
			{
				continue;
			}
			PackableModule candidate;
			if (((!first) ? (index > bestIndex) : (index < bestIndex)) && module.TryGetComponentSafe(out candidate) && candidate.TargetState == PackableState.Closed == deploy)
			{
				bestIndex = index;
				packableModule = candidate;
			}
		}
		if (packableModule != null)
		{
			packableModule.SetTargetState(deploy);
		}
	}

	public void DeployNone()
	{
		foreach (GridModule module in m_drillship.GetModules())
		{
			if (m_moduleCategory.Modules.Contains(module.Item) && module.TryGetComponentSafe(out PackableModule packableModule))
			{
				packableModule.SetTargetState(deployed: false);
			}
		}
	}

	/// <summary>
	/// Leaves only the module with the lowest category index deployed. A previous best is packed
	/// when a lower index appears, and every other module is packed. A module sharing the best's
	/// index is packed too, since only a strictly lower index replaces the best.
	/// </summary>
	public void DeployFirst()
	{
		int bestIndex = int.MaxValue;
		Packable packable = null;
		foreach (GridModule module in m_drillship.GetModules())
		{
			int index = System.Array.IndexOf(m_moduleCategory.Modules, module.Item);
			PackableModule packableModule;
			if (index < 0 || !module.TryGetComponentSafe(out packableModule))
			{
				continue;
			}
			if (index < bestIndex)
			{
				if (packable != null)
				{
					packable.SetTargetState(deployed: false);
				}
				bestIndex = index;
				packable = packableModule;
			}
			else
			{
				packableModule.SetTargetState(deployed: false);
			}
		}
		if (packable != null)
		{
			packable.SetTargetState(deployed: true);
		}
	}

	/// <summary>
	/// Mirror of DeployFirst that keeps the highest category index deployed; a module with an equal
	/// index is packed.
	/// </summary>
	public void DeployLast()
	{
		int bestIndex = -1;
		Packable packable = null;
		foreach (GridModule module in m_drillship.GetModules())
		{
			int index = System.Array.IndexOf(m_moduleCategory.Modules, module.Item);
			PackableModule packableModule;
			if (index < 0 || !module.TryGetComponentSafe(out packableModule))
			{
				continue;
			}
			if (index > bestIndex)
			{
				if (packable != null)
				{
					packable.SetTargetState(deployed: false);
				}
				bestIndex = index;
				packable = packableModule;
			}
			else
			{
				packableModule.SetTargetState(deployed: false);
			}
		}
		if (packable != null)
		{
			packable.SetTargetState(deployed: true);
		}
	}

	public void DeployAll()
	{
		foreach (GridModule module in m_drillship.GetModules())
		{
			if (m_moduleCategory.Modules.Contains(module.Item) && module.TryGetComponentSafe(out PackableModule packableModule))
			{
				packableModule.SetTargetState(deployed: true);
			}
		}
	}
}
