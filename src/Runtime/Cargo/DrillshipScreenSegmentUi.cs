/*
 * Splits a grid container's exterior modules into three lists (top, left and right) for one
 * drillship screen segment. Assigning data, or any module change on the bound grid, schedules
 * UpdateModules through OnUpdate, keyed by m_version. SetGrid moves the ModuleChanged subscription
 * to the new grid, and disabling drops it. UpdateModules sorts modules by their bounds into a
 * shared temporary array, then AssignModules copies each group's non-null entries into its
 * collection.
 */
using System;
using Unity.Mathematics;
using UnityEngine;

public class DrillshipScreenSegmentUi : ItemElement<GridContainer>
{
	[UnityEngine.SerializeField]
	private ItemCollection<GridModule> m_topModules;

	[UnityEngine.SerializeField]
	private ItemCollection<GridModule> m_leftModules;

	[UnityEngine.SerializeField]
	private ItemCollection<GridModule> m_rightModules;

	private static ArrayStore<GridModule> m_tmpModules = new ArrayStore<GridModule>(32);

	private Action<GridModule, ModuleChangeKind> m_moduleChanged;

	private GridContainer m_grid;

	private long m_version;

	public DrillshipScreenSegmentUi()
	{
		m_moduleChanged = delegate
		{
			ScheduleUpdate();
		};
	}

	private void OnDisable()
	{
		SetGrid(null);
	}

	public override void SetData(in GridContainer grid)
	{
		SetGrid(grid);
		ScheduleUpdate();
	}

	private void SetGrid(GridContainer newGrid)
	{
		if (m_grid != newGrid)
		{
			if ((bool)m_grid)
			{
				m_grid.ModuleChanged -= m_moduleChanged;
			}
			m_grid = newGrid;
			if ((bool)m_grid)
			{
				m_grid.ModuleChanged += m_moduleChanged;
			}
		}
	}

	private void ScheduleUpdate()
	{
		this.OnUpdate(0f, delegate(DrillshipScreenSegmentUi s)
		{
			s.UpdateModules();
		}, (DrillshipScreenSegmentUi s) => ref s.m_version);
	}

	private void UpdateModules()
	{
		using (m_tmpModules.Temporary())
		{
			int groupSize = 0;
			if ((bool)m_grid)
			{
				// Each group has one slot for every 4 units of grid depth. For example, with
				// Size.z 16, groupSize is 4, and a module at Min (0,0,8) has y 0 and x 0, so it
				// goes to group 1 (left), slot 2, array index 6.
				groupSize = m_grid.Size.z / 4;
				foreach (GridModule module in m_grid.Modules)
				{
					if (!module.IsInteriorModule)
					{
						BoundsI bounds = module.Bounds;
						int slot = bounds.Min.z / 4;
						// A non-zero Min.y puts the module in group 0 (top). Otherwise Min.x
						// selects group 1 (left) when it is zero and group 2 (right) when it is
						// not.
						int groupIndex = ((bounds.Min.y != 0) ? 0 : ((bounds.Min.x == 0) ? 1 : 2));
						m_tmpModules[groupIndex * groupSize + slot] = module;
					}
				}
			}
			AssignModules(ref m_topModules, m_tmpModules.Data, 0, groupSize);
			AssignModules(ref m_leftModules, m_tmpModules.Data, 1, groupSize);
			AssignModules(ref m_rightModules, m_tmpModules.Data, 2, groupSize);
		}
	}

	private void AssignModules(ref ItemCollection<GridModule> collection, ArrayReader<GridModule> modules, int groupIndex, int groupSize)
	{
		using (collection.Clear())
		{
			for (int i = 0; i < groupSize; i++)
			{
				GridModule gridModule = modules[groupIndex * groupSize + i];
				if ((bool)gridModule)
				{
					collection.Add(gridModule);
				}
			}
		}
	}
}
