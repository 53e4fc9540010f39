/*
 * Static console front end. Execute echoes the typed line, splits it on spaces and runs the
 * registered command named by the first word, or reports that none exists. All text leaves through
 * the Output event. Clear sends null, which the UI treats as a request to wipe its history.
 */
using System;
using System.Text;
using UnityEngine;

public static class Console
{
    public static event Action<StringBuilder> Output;

    /// <summary>
    /// A single builder is cleared and refilled for each write, so listeners must read it during
    /// the event rather than keep it.
    /// </summary>
    static StringBuilder m_tmpText = new StringBuilder(256);

    public static void Clear()
    {
        Write((StringBuilder)null);
    }

    public static void Execute(string command)
    {
        Write(m_tmpText.Clear().Append("> ").Append(command).AppendLine());

        string[] args = command.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (ConsoleStore.Commands.TryGetValue(args[0], out ConsoleCommandSlot slot))
        {
            // The whole split line is passed on, with Args[0] being the command name itself.
            ConsoleStore.GetCommand(slot).Handler(new ConsoleCommandArgs() { Args = args });
        }
        else
        {
            Write(m_tmpText.Clear().Append("Command not found: ").Append(command).AppendLine());
        }
    }

    public static void Write(string text)
    {
        Write(m_tmpText.Clear().Append(text));
    }

    public static void WriteLine(string text)
    {
        Write(m_tmpText.Clear().Append(text).AppendLine());
    }

    public static void Write(StringBuilder builder)
    {
        Output?.Invoke(builder);
    }
}
