/*
 * Finds drillship or train modules by item definition: the first match, the nearest match through
 * ClosestHelper, the damaged ones, or a count of matching object items.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class ModuleHelper
{
	public static int GetObjectCount(this TrainRuntime runtime, List<ItemDefinition> modules)
	{
		int count = 0;
		var items = runtime.ObjectItems;
		foreach (var item in modules)
		{
			// Definitions missing from ObjectItems add nothing; a definition listed twice is
			// counted twice.
			if (items.TryGetValue(item, out int itemCount))
				count += itemCount;
		}

		return count;
	}

	public static GridModule FindModule(this Drillship drillship, List<ItemDefinition> modules)
	{
		// Returns the first match in GetModules order, not the nearest one, and null when nothing
		// matches.
		foreach (var module in drillship.GetModules())
		{
			if (modules.Contains(module.Item))
				return module;
		}

		return null;
	}

	public static GridModule FindModule(this Drillship drillship, List<ItemDefinition> modules, Transform closestTo)
	{
		return FindModule(drillship, modules, closestTo.position);
	}

	public static GridModule FindModule(this Drillship drillship, List<ItemDefinition> modules, Vector3 closestTo)
	{
		var helper = new ClosestHelper<GridModule>(closestTo);
		foreach (var module in drillship.GetModules())
		{
			if (modules.Contains(module.Item))
				helper.Include(module);
		}

		return helper.Result;
	}

	public static GridModule FindModule<TContext>(this Drillship drillship, TContext context, Func<GridModule, TContext, bool> predicate, Vector3 closestTo)
	{
		var helper = new ClosestHelper<GridModule>(closestTo);
		foreach (var module in drillship.GetModules())
		{
			// The context is handed to the predicate on each call, so the predicate need not
			// capture state.
			if (predicate(module, context))
				helper.Include(module);
		}

		return helper.Result;
	}

	public static void GetDamagedModules(TrainRuntime runtime, List<GridModule> results)
	{
		foreach (var moduleData in runtime.Modules)
		{
			if (moduleData.Value.IsDamaged &&
				moduleData.Key is GridModule module)
			{
				// Appends without clearing results, and only for keys that are GridModule
				// instances.
				results.Add(module);
			}
		}
	}

	public static bool TryGetClosestModule(List<GridModule> modules, Vector3 closestTo, out int totalCount, out GridModule closestModule)
	{
		var helper = new ClosestHelper<GridModule>(closestTo);
		totalCount = 0;
		
		foreach (GridModule module in modules)
		{
			if (module != null)
			{
				// totalCount counts only non-null entries; the return value says whether
				// ClosestHelper produced a module.
				++totalCount;
				helper.Include(module);
			}
		}

		closestModule = helper.Result;
		return closestModule != null;
	}
}
