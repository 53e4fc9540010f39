/*
 * Holds the per-parameter metadata for a command method: argument names, optional converter types
 * and default values. It also builds a usage line that marks the first RequiredArgumentCount
 * arguments as <required> and the rest as [optional].
 */
using System.Text;

public struct CommandArgumentsDescriptor
{
	public readonly CommandArgInfo[] Info;
	public readonly System.Type[] Converters;
	public readonly object[] DefaultValues;
	public int RequiredArgumentCount;
	public string Usage;

	public CommandArgumentsDescriptor(int parameterCount)
	{
		Info = new CommandArgInfo[parameterCount];
		Converters = new System.Type[parameterCount];
		DefaultValues = new object[parameterCount];
		RequiredArgumentCount = 0;
		Usage = null;
	}

	public void CreateUsage(string commandName)
	{
		var sb = new StringBuilder(commandName.Length + 10 + Info.Length * 12);
		sb.Append("Usage: ").Append(commandName);
		for( int i = 0; i < Info.Length; i++ )
		{
			sb.Append(' ');
			// Example: for "spawn" with arguments count and name and RequiredArgumentCount 1, this
			// produces "Usage: spawn <count> [name]".
			if (i >= RequiredArgumentCount)
				sb.Append('[').Append(Info[i].Name).Append(']');
			else
				sb.Append('<').Append(Info[i].Name).Append('>');
		}

		Usage = sb.ToString();
	}
}
