/*
 * Stores a 2D color gradient as one flat Colors array split into rows, where Widths[i] is the
 * number of colors in row i. GetPixels turns it into a texture-sized pixel block, stretching each
 * row across the widest row. Serialize and Deserialize carry it over the network. Deserialize
 * clamps the row widths so the rows never reach past the colors that arrived.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

[Serializable]
public struct PaintGradient2d
{
	[ColorUsage( true, true ), NonReorderable] public Color[] Colors;
	[NonReorderable] public int[] Widths;

	public PaintGradient2d( Color color )
	{
		Colors = new Color[] { color };
		Widths = new int[] { 1 };
	}

	public void Validate()
	{
		// If either array is null, the whole gradient becomes a single red color.
		if( Colors == null || Widths == null )
			this = new PaintGradient2d( Color.red );
	}

	public Vector2I GetPixels( ref Color[] pixels )
	{
		int width = 0;
		int height = Widths.Length;

		for( int i = 0; i < Widths.Length; ++i )
			width = Math.Max( Widths[i], width );

		// Reuses the caller's buffer when it is big enough, so the buffer may be longer than
		// width*height.
		if( pixels == null || pixels.Length < width * height )
			pixels = new Color[width * height];

		for( int i = 0, index = 0; i < height; ++i )
		{
			var slice = new ArraySlice<Color>( Colors, index, Widths[i] );
			for( int j = 0; j < width; ++j )
			{
				if( slice.Count > 0 )
				{
					// Spreads a row's colors evenly across the full width. With width 3 and a row
					// of 2 colors, columns 0, 1 and 2 sample at 0, 0.5 and 1, so the middle pixel
					// is half of each color.
					float sample = Mathf.Min( (float) j / (width - 1) * (slice.Count - 1), slice.Count - 1 );
					int prev = Mathf.FloorToInt( sample );
					int next = Mathf.CeilToInt( sample );
					float remainder = sample % 1;

					pixels[i * width + j] = Color.Lerp( slice[prev], slice[next], remainder );
				}
				else
				{
					// Empty rows are filled with black.
					pixels[i * width + j] = Color.black;
				}
			}
			// Advances to where the next row starts in the flat Colors array.
			index += slice.Count;
		}

		return new Vector2I( width, height );
	}

	public int GetColorIndex( int rowIndex, int colorOffset )
	{
		// Adds the widths of the earlier rows. With Widths {3,2}, row 1 and offset 1 give 4.
		int result = colorOffset;
		for( int i = 0; i < rowIndex; ++i )
			result += Widths[i];

		return result;
	}

	public void Serialize( NetworkWriter writer, int maxColorCount, int maxHeight )
	{
		// Counts are cut to the limits, and the widths are written uncut, so they may refer to
		// colors that were not sent.
		int colorCount = Math.Min( Colors.Length, maxColorCount );
		int heightCount = Math.Min( Widths.Length, maxHeight );

		writer.WritePackedUInt32( (uint) colorCount );
		writer.WritePackedUInt32( (uint) heightCount );

		for( int i = 0; i < colorCount; ++i )
			writer.WriteHalf4( Colors[i] );

		for( int i = 0; i < heightCount; ++i )
			writer.WritePackedUInt32( (uint) Widths[i] );
	}

	public void Deserialize( NetworkReader reader )
	{
		ulong colorCount = reader.ReadPackedUInt32();
		ulong heightCount = reader.ReadPackedUInt32();

		// Each value takes at least one byte, so a count sum larger than the bytes left cannot be
		// valid, and it is rejected before any arrays are allocated.
		ulong available = (ulong) reader.Length - (ulong) reader.Position;
		if( colorCount + heightCount > available )
			throw new IndexOutOfRangeException( "Gradient size exceeds message length" );

		if( Colors == null || Colors.Length != (long) colorCount )
			Colors = new Color[colorCount];

		if( Widths == null || Widths.Length != (long) heightCount )
			Widths = new int[heightCount];

		for( ulong i = 0; i < colorCount; ++i )
			Colors[i] = reader.ReadHalf4();

		ulong remainingColors = colorCount;
		for( ulong i = 0; i < heightCount; ++i )
		{
			// Each width is capped by the colors not yet assigned to a row, so the widths add up
			// to no more than colorCount.
			int width = (int) Math.Min( (ulong) reader.ReadPackedUInt32(), remainingColors );
			Widths[i] = width;
			remainingColors -= (ulong) width;
		}
	}
}
