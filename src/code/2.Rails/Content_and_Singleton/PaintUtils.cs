/*
 * Saves a palette and every child PaintSegment into one buffer and restores them, repainting each
 * loaded segment before the palette is applied.
 */
using System.Linq;
using UnityEngine;

public static class PaintUtils
{
	public class DataPaintBuffer : Data
	{
		public DataComponent Palette;
		public DataComponent[] Segments;
	}

	public static DataPaintBuffer SavePaintJob(this PaintPalette palette)
	{
		return new DataPaintBuffer
		{
			Palette = palette.Save(),
			Segments = palette.GetComponentsInChildren<PaintSegment>().Select(s => s.Save()).ToArray()
		};
	}

	public static void LoadPaintJob(this PaintPalette palette, DataPaintBuffer data)
	{
		if (data.Palette != null)
			palette.Load(data.Palette, out _);

		var segments = palette.GetComponentsInChildren<PaintSegment>();
		// Segments pair with saved entries by child order; extras on either side are skipped.
		int length = Mathf.Min(segments.Length, data.Segments.OrEmpty().Length);

		for (int i = 0; i < length; i++)
		{
			segments[i].Load(data.Segments[i], out _);
			segments[i].NotifyPaletteChanged();
		}

		palette.Apply();
	}
}
