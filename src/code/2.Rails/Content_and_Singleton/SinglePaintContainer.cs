using UnityEngine;

/// <summary>
/// Used for components that can have only a single paint pattern.
/// PaintElement components refer to this and are the ones modifying the meshes they are assigned to.
/// </summary>
public class SinglePaintContainer : PaintContainer
{
	[SerializeField] private byte m_patternIndex;
	[SerializeField, ValidateChildComponents] private PaintElement[] m_elements = EmptyArray<PaintElement>.Value;

	private void OnValidate()
	{
		NotifyPaletteChanged(BitField32.Full);
	}
	
	public override void NotifyPaletteChanged(BitField32 changedPatternMask)
	{
		var palette = Palette;
		var runtime = palette != null ? palette.GetRuntime(m_patternIndex) : null;

		foreach (var element in m_elements)
			element.ApplyPaint(runtime, PaintDecalLayer.All, Matrix4x4.identity);
	}
}
