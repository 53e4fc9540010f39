/*
 * Shows a drillship module view through a fixed set of serialized ModuleBlockUi components,
 * enabling them only while a module is assigned. Setting Module disables every block, stores the
 * new module and re-enables the blocks if it is non-null. Returning to the pool clears the module
 * the same way. An editor check requires the blocks to be disabled outside play mode and flags
 * more than one block with a non-null RequiredViewComponent.
 */
using System;
using System.Linq;
using UnityEngine;

public class DrillshipModuleViewUi : PooledPrefab
{
	[UnityEngine.SerializeField]
	[ValidateChildComponentsAttribute]
	private ModuleBlockUi[] m_blocks = EmptyArray<ModuleBlockUi>.Value;

	private DrillshipModuleView m_module;

	public ArrayReader<ModuleBlockUi> Blocks => m_blocks;

	public DrillshipModuleView Module
	{
		get
		{
			return m_module;
		}
		set
		{
			SetModule(value);
		}
	}

	protected override void OnStop()
	{
		SetModule(null);
		base.OnStop();
	}

	private void SetModule(DrillshipModuleView module)
	{
		if (m_module != module)
		{
			// Blocks are switched off before the swap so none stays enabled for the old module,
			// and assigning the current module again does nothing.
			EnableBlocks(enable: false);
			m_module = module;
			if ((bool)m_module)
			{
				EnableBlocks(enable: true);
			}
		}
	}

	private void EnableBlocks(bool enable)
	{
		foreach (ModuleBlockUi block in m_blocks)
		{
			block.enabled = enable;
		}
	}

	[ValidateAttribute]
	protected ValidationErrors ValidateBlocks()
	{
		ValidationErrors result = ValidationErrors.None;
		if (ValidateAttribute.ApplyFix)
		{
			foreach (ModuleBlockUi block in m_blocks)
			{
				EditorUtils.RecordUndo(block, "Disable block");
				block.enabled = false;
				EditorUtils.SetDirty(block);
			}
		}
		else
		{
			if (!Application.isPlaying && m_blocks.Any((ModuleBlockUi s) => s.enabled))
			{
				result = ValidationErrors.Create("Block components must be disabled");
			}
			if (m_blocks.Select((ModuleBlockUi s) => s.RequiredViewComponent).Filter((Type s) => s != null).Length > 1)
			{
				result += "There are ModuleBlockUi components with conflicting RequiredViewComponent";
			}
		}
		return result;
	}
}
