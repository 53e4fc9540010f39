/*
 * Parses console input. ConsoleHelper scans the process command-line arguments for tokens starting
 * with "+". It treats each one as a command name, gathers the following tokens as its arguments
 * and runs the command through Console_old.Execute. ConsoleParser tokenizes console text using an
 * index held by the caller. TryParseCommand skips whitespace and semicolons and reads a name.
 * TryParseArgument reads the next argument and stops at ';', leaving the caller to move on to the
 * next command.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public static class ConsoleHelper
{
	static public void ParseCommandLine()
	{
		var arguments = new List<string>(8);
		var clargs = CommandLineArguments.Arguments;
		for (int i = 0; i < clargs.Length; i++)
		{
			var cl = clargs[i];
			if( cl.StartsWith("+") )
			{
				string cmd = cl.Substring(1);
				using( arguments.Temporary() )
				{
					// The outer index advances past every consumed argument, so those tokens are
					// not rescanned as commands. Example: "+map dm1 -batch" runs map with ["dm1"],
					// and "-batch" is then skipped.
					for (  ; i+1 < clargs.Length && IsArgument(clargs[i+1]); i++)
					{
						arguments.Add(clargs[i+1]);
					}

					Debug.Log("Command line parser executing command: " + cmd + " " + string.Join(" ", arguments));
					Console_old.Execute(cmd, arguments);
				}
			}
		}
	}

	static bool IsArgument(string str)
	{
		// A token starting with '-' or '+', bare or after a quote, ends the argument list; this
		// includes a number such as -5.
		return !str.StartsWith("-") && !str.StartsWith("+") && !str.StartsWith("\"-") && !str.StartsWith("\"+");
	}
}

public static class ConsoleParser
{
	public static bool TryParseCommand(CharSpan text, ref int index, out CharSpan command)
	{
		if (BeginParseCommand(text, ref index))
		{
			command = ParseCommand(text, ref index);
			return command.Length > 0;
		}

		command = default;
		return false;
	}

	private static bool BeginParseCommand(CharSpan text, ref int index)
	{
		while (index < text.Length)
		{
			char c = text[index];
			// ';' separates commands, so separators left over from the previous command are
			// skipped here too.
			if (c != ' ' && c != '\t' && c != '\r' && c != ';')
			{
				return true;
			}
			index++;
		}
		return false;
	}

	private static CharSpan ParseCommand(CharSpan text, ref int index)
	{
		int start;
		// A quoted name runs to the closing quote. Without a closing quote, the loop ends and the
		// name is the rest of the text.
		if (text[index] == '\"')
		{
			index++;
			start = index;
			while (index < text.Length)
			{
				if (text[index] == '\"')
				{
					index++;
					// index is already past the closing quote, hence the extra -1. Example: in
					// "\"ab\" x", start is 1 and the quote is at 3, so the name is "ab".
					return text.Substring(start, index - start - 1);
				}
				index++;
			}
		}
		else
		{
			start = index;
			while (index < text.Length)
			{
				char c = text[index];
				// An unquoted name stops at whitespace, a quote or ';' without consuming that
				// character.
				if (c == ' ' || c == '\t' || c == '\r' || c == '\"' || c == ';')
				{
					return text.Substring(start, index - start);
				}
				index++;
			}
		}
		return text.Substring(start, text.Length - start);
	}

	private static bool BeginParseArgument(CharSpan text, ref int index)
	{
		while (index < text.Length)
		{
			char c = text[index];
			// The index is left on the ';' so that the next TryParseCommand skips it and starts
			// the next command.
			if (c == ';')
			{
				return false;
			}
			if (c != ' ' && c != '\t' && c != '\r')
			{
				return true;
			}
			index++;
		}
		return false;
	}
	public static bool TryParseArgument(CharSpan text, ref int index, out CharSpan argument)
	{
		if (!BeginParseArgument(text, ref index))
		{
			argument = default;
			return false;
		}

		bool fInQuotes = false;
		if (text[index] == '\"')
		{
			fInQuotes = true;
			index++;
		}

		int start = index;
		while (index < text.Length)
		{
			char c = text[index];
			// Any quote ends the argument, even an unquoted one, but only an opening quote causes
			// the closing one to be consumed. In a"b the argument is "a", and the next call begins
			// a quoted argument at that quote.
			if (c == '\"')
			{
				argument = text.Substring(start, index - start);
				if (fInQuotes)
				{
					index++;
				}
				return true;
			}
			else if (!fInQuotes && (c == ';' || c == ' ' || c == '\t' || c == '\r'))
			{
				argument = text.Substring(start, index - start);
				return true;
			}
			index++;
		}

		// Text that ends before a closing quote or separator gives the rest of the input as the
		// argument.
		argument = text.Substring(start, text.Length - start);
		return true;
	}
}

/// <summary>
/// Marker attribute with no members; it can be applied only to classes and structs.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
public class ConsolePreloadAttribute : Attribute
{}
