/*
 * Gives each train object one group per module category, created on first request and reused
 * afterwards, so every caller asking for a category shares the same cached lists.
 */
using System.Collections.Generic;

using UnityEngine;

public class TrainModuleGroupCache : MonoBehaviour
{
	private TrainRuntime m_runtime;
	private TrainCore m_core;
	private Dictionary<ModuleCategory, TrainModuleGroup> m_groups = new Dictionary<ModuleCategory, TrainModuleGroup>(8);
	private void Awake()
	{
		m_runtime = GetComponent<TrainRuntime>();
		m_core = GetComponent<TrainCore>();
	}
	/// <summary>
	/// Adds the cache component when it is missing. On an active object AddComponent runs Awake at
	/// once, so the runtime and core references are set before GetGroup builds a group.
	/// </summary>
	public static TrainModuleGroup Get(TrainRuntime runtime, ModuleCategory category)
	{
		if(!runtime.gameObject.TryGetComponent(out TrainModuleGroupCache cache))
		{
			cache = runtime.gameObject.AddComponent<TrainModuleGroupCache>();
		}
		return cache.GetGroup(category);
	}
	public TrainModuleGroup GetGroup(ModuleCategory category)
	{
		if(!m_groups.TryGetValue(category, out TrainModuleGroup group))
		{
			group = new TrainModuleGroup(m_runtime, m_core, category);
			m_groups[category] = group;
		}
		return group;
	}
}
