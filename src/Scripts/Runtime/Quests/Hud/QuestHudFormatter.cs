/*
 * Builds quest HUD text for one task. Format preprocesses a format string and then expands it with
 * four single arguments, a player list and a combined argument list. Each of these is wrapped in a
 * formattable struct whose Write calls back into the static writers here. Each argument goes
 * through the task's formatter chain and falls back to a default writer when no formatter accepts
 * it. All calls share one static char buffer, so calls must not run at the same time.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Rock;
using UnityEngine;

/// <summary>Formats quest tasks for quest HUD</summary>
public static partial class QuestHudFormatter
{
    /// <summary>
    /// Holds the preprocessed text so that the same StringBuilder can be cleared and reused for the
    /// final output; it is passed by ref to CopyTo.
    /// </summary>
    private static char[] m_tmpText = new char[1024];

    public static void Format(in TaskActionData data, string format, string playersFormat, StringBuilder text)
    {
        // Without a task description, the format string is ignored and a placeholder is written
        // instead, followed by the debug source's name when there is one.
        if (data.TaskDescription == null)
        {
            text.Append("-Missing-");
            if (data.DebugSource != null)
            {
                text.Append(" ");
                text.Append(data.DebugSource.name);
            }
        }
        else
        {
            // A null or empty format leaves text exactly as the caller passed it.
            if (string.IsNullOrEmpty(format))
            {
                return;
            }
            Subformat<ArgumentInfo> arg0 = new ArgumentInfo(in data.Arg0, data.TaskDescription.Formatters);
            Subformat<ArgumentInfo> arg1 = new ArgumentInfo(in data.Arg1, data.TaskDescription.Formatters);
            Subformat<ArgumentInfo> arg2 = new ArgumentInfo(in data.Arg2, data.TaskDescription.Formatters);
            Subformat<ArgumentInfo> arg3 = new ArgumentInfo(in data.Arg3, data.TaskDescription.Formatters);
            Subformat<PlayerList> players = new PlayerList(in data.Players, playersFormat);
            Subformat<ArgumentList> arguments = new ArgumentList(in data.Arg0, in data.Arg1, in data.Arg2, in data.Arg3, data.TaskDescription.Formatters);
            // Preprocessing writes into text. Its content is then copied into the buffer and text
            // is cleared so it can receive the expanded result, and value covers only the first
            // text.Length chars of the buffer.
            TextPreProcessing.Process(format, text);
            StringBuilderExtensions.CopyTo(text, ref m_tmpText);
            ReadOnlySpan<char> value = new ReadOnlySpan<char>(m_tmpText, 0, text.Length);
            text.Clear();
            StringBuilderExtensions.ConcatFormat(text, value, arg0, arg1, arg2, arg3, players, arguments, null);
        }
    }

    private static void WritePlayers(in TaskActionPlayers players, ReadOnlySpan<char> playerFormat, FormatArgs format, StringBuilder result)
    {
        // These are the defaults that Split may replace from the lines of playerFormat: a comma
        // separator, the same last separator, and "?" when there are no players.
        ReadOnlySpan<char> separator = ", ";
        ReadOnlySpan<char> lastSeparator = separator;
        ReadOnlySpan<char> otherPlayers = "?";
        StringSplitExtension.Split(playerFormat, "\r\n", ref separator, ref lastSeparator, ref otherPlayers);
        // Example with separators ", " and " or ": players A, B and C give "A, B or C", and A and
        // B alone give "A or B". Player1 and Player2 are checked on their own, not only after
        // Player0.
        if (players.Player0 == null)
        {
            result.Append(otherPlayers);
        }
        if (players.Player0 != null)
        {
            result.Append(players.Player0.Name);
        }
        if (players.Player1 != null)
        {
            ReadOnlySpan<char> value = ((players.Player2 != null) ? separator : lastSeparator);
            result.Append(value).Append(players.Player1.Name);
        }
        if (players.Player2 != null)
        {
            result.Append(lastSeparator).Append(players.Player2.Name);
        }
    }

    private static void WriteArgumentList(in ArgumentList argumentList, FormatArgs format, StringBuilder result)
    {
        bool anyWritten = false;
        // The format's padding is used as the first argument index, so padding 2 writes only
        // arguments 2 and 3, and padding 4 or more writes nothing.
        for (int i = (int)format.Padding; i < 4; i++)
        {
            TaskActionArgument source = GetArgument(in argumentList, i);
            // Default-valued arguments are skipped without a separator, so when only arguments 0
            // and 2 are set the output reads "a, c".
            if (source != default(TaskActionArgument))
            {
                if (anyWritten)
                {
                    result.Append(", ");
                }
                WriteArgument(in source, format, argumentList.Formatters, result);
                anyWritten = true;
            }
        }
    }

    public static void WriteArgument(in TaskActionArgument data, FormatArgs format, ArrayReader<TaskArgumentFormatter> formatters, StringBuilder result)
    {
        // Formatters are tried in array order, and the first one that returns true ends the
        // search.
        foreach (TaskArgumentFormatter formatter in formatters)
        {
            if (formatter.TryWriteArgument(in data, format, result))
            {
                return;
            }
        }
        TaskArgumentFormatter.WriteArgumentFallback(in data, format, result);
    }

    /// <summary>Formattable list of task players</summary>
    private readonly struct PlayerList : IFormattableValue
    {
        public readonly TaskActionPlayers Players;
        public readonly string PlayerFormat;

        public PlayerList(in TaskActionPlayers players, string playerFormat)
        {
            Players = players;
            PlayerFormat = playerFormat;
        }

        /// <summary>
        /// The stored format string converts to the span that WritePlayers splits into separators.
        /// </summary>
        public void Write(FormatArgs args, StringBuilder result)
        {
            WritePlayers(in Players, PlayerFormat, args, result);
        }
    }

    /// <summary>Formattable list of task arguments</summary>
    private readonly struct ArgumentList : IFormattableValue
    {
        public readonly TaskActionArgument Arg0;
        public readonly TaskActionArgument Arg1;
        public readonly TaskActionArgument Arg2;
        public readonly TaskActionArgument Arg3;
        public readonly ArrayReader<TaskArgumentFormatter> Formatters;

        public ArgumentList(in TaskActionArgument arg0, in TaskActionArgument arg1, in TaskActionArgument arg2, in TaskActionArgument arg3, ArrayReader<TaskArgumentFormatter> formatters)
        {
            Arg0 = arg0;
            Arg1 = arg1;
            Arg2 = arg2;
            Arg3 = arg3;
            Formatters = formatters;
        }

        public void Write(FormatArgs args, StringBuilder result)
        {
            // Passes the whole struct by reference so that WriteArgumentList can pick arguments by
            // index.
            WriteArgumentList(in this, args, result);
        }
    }

    /// <summary>Formattable single task argument</summary>
    private readonly struct ArgumentInfo : IFormattableValue
    {
        public readonly TaskActionArgument Argument;
        public readonly ArrayReader<TaskArgumentFormatter> Formatters;

        public ArgumentInfo(in TaskActionArgument argument, ArrayReader<TaskArgumentFormatter> formatters)
        {
            Argument = argument;
            Formatters = formatters;
        }

        public void Write(FormatArgs args, StringBuilder result)
        {
            WriteArgument(in Argument, args, Formatters, result);
        }
    }
}
