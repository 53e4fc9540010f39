/*
 * An item stat carrying three toolbar overlay data assets, for generic, module and subpart errors,
 * exposed through read-only properties.
 */
using UnityEngine;

public class ToolbarErrorStat : ItemStat
{
	[NotNull]
	[SerializeField]
	private ToolbarOverlayData m_genericError;

	[NotNull]
	[SerializeField]
	private ToolbarOverlayData m_moduleError;

	[NotNull]
	[SerializeField]
	private ToolbarOverlayData m_subpartError;

	public ToolbarOverlayData GenericError => m_genericError;

	public ToolbarOverlayData ModuleError => m_moduleError;

	public ToolbarOverlayData SubpartError => m_subpartError;
}
