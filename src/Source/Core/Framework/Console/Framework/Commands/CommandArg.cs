/// <summary>
/// Represents a run of Count parsed arguments starting at Offset in Ranges, where each range marks
/// one argument in the shared Text buffer, so a subset of arguments reuses the same arrays.
/// </summary>
public struct CommandArgs
{
	public char[] Text;
	public ArgumentRange[] Ranges;
	public int Offset;
	public int Count;

	public CharSpan this[int argumentIndex]
	{
		// Index 0 maps to Ranges[Offset]; for example, Offset 2 with index 1 reads Ranges[3].
		get { var r = Ranges[Offset + argumentIndex]; return new CharSpan(Text, r.Index, r.Length); }
	}

	public CommandArgs(char[] text, ArgumentRange[] ranges, int argumentOffset, int argumentCount)
	{
		Text = text;
		Offset = argumentOffset;
		Count = argumentCount;
		Ranges = ranges;
	}

	public override string ToString()
	{
		if (Count == 0)
			return string.Empty;
		string text = this[0].ToString();
		for (int i = 1; i < Count; i++)
		{
			// Arguments are rejoined with single spaces, so the spacing between them in Text is
			// not kept.
			text += " " + this[i];
		}

		return text;
	}

	/// <summary>
	/// Has zero arguments over empty arrays rather than null ones.
	/// </summary>
	public static readonly CommandArgs Empty = new CommandArgs(EmptyArray<char>.Value, EmptyArray<ArgumentRange>.Value, 0, 0);
}
