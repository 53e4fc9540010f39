/*
 * Parses and runs console command lines, and filters console logging by bitmask. A line is split
 * into commands and arguments whose character ranges point into one shared text buffer and one
 * shared range stack. Each command is then looked up by name in ConBase.Instances and given a
 * CommandArgs view. A log type passes only if it has a bit in LogInclude and none in LogExclude,
 * and SetLogLevel rewrites those masks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// This is the console command processor
public class Console_old
{
    /// <summary>
    /// Bitmasks over ConsoleLogType. By default every bit is included and none is excluded.
    /// </summary>
    public static readonly ConFieldInt LogInclude = new ConFieldInt("logInclude", int.MaxValue, ConFlags.ReadOnly, "Log event types that are logged", 0, int.MaxValue);
    public static readonly ConFieldInt LogExclude = new ConFieldInt("logExclude", 0, ConFlags.ReadOnly, "Log event types that are not logged, even when active", 0, int.MaxValue);

    // We use a global text stack to avoid GC alloc. Commands contain character span to a global stack
    private static TextStack m_tmpCommands = new TextStack(1024);
    /// <summary>
    /// Shared by all executions. Each command records the stack count as its Offset, so a command
    /// that runs another line, such as an alias, pushes above it, and the token restores the count
    /// afterwards.
    /// </summary>
    private static PushStack<ArgumentRange> m_tmpArgs = new PushStack<ArgumentRange>(16);

    public static void Execute(string commandLine)
    {
        // The span is used only inside this using block, while the pushed text is still on the
        // stack.
        using (m_tmpCommands.Push(commandLine, out CharSpan commandSpan))
            Execute(commandSpan);
    }

    public static void Execute(string command, IEnumerable<string> args)
    {
        using (m_tmpCommands.Push(command, out CharSpan commandSpan))
        using (m_tmpArgs.GetToken())
        {
            var cmdArgs = new CommandArgs();
            cmdArgs.Text = m_tmpCommands.Data;
            cmdArgs.Offset = m_tmpArgs.Count;

            foreach(var arg in args)
            {
                m_tmpCommands.Push(arg, out CharSpan argSpan);
                ArgumentRange argRange;
                argRange.Index = argSpan.Index;
                argRange.Length = argSpan.Length;
                m_tmpArgs.Push(argRange);
            }

            cmdArgs.Count = m_tmpArgs.Count - cmdArgs.Offset;
            cmdArgs.Ranges = m_tmpArgs.Data;

            Execute(commandSpan, in cmdArgs);
        }
    }

    public static void Execute(CharSpan commandLine)
    {
        // Parse each command from the line
        int offset = 0;
        while(ConsoleParser.TryParseCommand(commandLine, ref offset, out CharSpan command))
        {
            // Reuse argument stack
            using (m_tmpArgs.GetToken())
            {
                var cmdArgs = new CommandArgs();
                // Argument ranges are offsets into the command line's own array, so no argument
                // text is copied.
                cmdArgs.Text = commandLine.Array;
                cmdArgs.Offset = m_tmpArgs.Count;

                while (ConsoleParser.TryParseArgument(commandLine, ref offset, out CharSpan arg))
                {
                    ArgumentRange argRange;
                    argRange.Index = arg.Index;
                    argRange.Length = arg.Length;
                    m_tmpArgs.Push(argRange);
                }

                cmdArgs.Count = m_tmpArgs.Count - cmdArgs.Offset;
                cmdArgs.Ranges = m_tmpArgs.Data;

                Execute(command, in cmdArgs);
            }
        }
    }

    public static void Execute(CharSpan command, in CommandArgs args)
    {
        // Find the command
        if(ConBase.Instances.TryGetValue(command, out ConBase con))
        {
            // Execute it
            if (IsLogging(ConsoleLogType.Debug))
                Log($"Executing command: {command} {args}", ConsoleLogType.Debug);

            con.Execute(args);
        }
        else
        {
            // Unknown names go to Debug.Log directly and are not filtered by the log masks.
            UnityEngine.Debug.Log($"Unknown command: {command}");
        }
    }

    public static void Log(string str, ConsoleLogType logType = ConsoleLogType.Info)
    {
        if (str != null && IsLogging(logType))
            Debug.Log(str);
    }

    public static bool IsLogging(ConsoleLogType logType)
    {
        // For example, a type with two bits is logged if either bit is included, but blocked if
        // either bit is excluded.
        return (LogInclude.Value & (int)logType) != 0 && (LogExclude.Value & (int)logType) == 0;
    }

    public static bool IsIncludedLog(ConsoleLogType logType)
    {
        // Unlike IsLogging, this requires every bit of the type to be set.
        return (LogInclude.Value & (int)logType) == (int)logType;
    }

    public static bool IsExcludedLog(ConsoleLogType logType)
    {
        return (LogExclude.Value & (int)logType) == (int)logType;
    }


    public static void IncludeLog(ConsoleLogType logType, bool include)
    {
        // Goes through Value, so the field's clamp and change event apply.
        if (include)
            LogInclude.Value |= (int)logType;
        else LogInclude.Value &= ~(int)logType;
    }

    public static void ExcludeLog(ConsoleLogType logType, bool exclude)
    {
        if (exclude)
            LogExclude.Value |= (int)logType;
        else LogExclude.Value &= ~(int)logType;
    }

    [ConCommand("setLogLevel", "Sets basic log level, 0=no logging, 1=errors, 2=warning, 3=info, 4=debug (def:2)")]
    public static void SetLogLevel(int level)
    {
        if(level < 0 || level > 4)
        {
            Log("Log level is expected to be between 0 and 4 (inclusive)", ConsoleLogType.ArgumentValue);
            return;
        }

        ConsoleLogType mask;
        // The mask lists the level bits to exclude. Level 2 excludes Info and Debug, so Warning
        // and the remaining level bits still log, and level 4 excludes none.
        switch (level)
        {
            case 0:
                mask = ConsoleLogType.LogLevels;
                break;
            case 1:
                mask = ConsoleLogType.Warning | ConsoleLogType.Info | ConsoleLogType.Debug;
                break;
            case 2:
                mask = ConsoleLogType.Info | ConsoleLogType.Debug;
                break;
            case 3:
                mask = ConsoleLogType.Debug;
                break;
            case 4:
            default:
                mask = ConsoleLogType.None;
                break;
        }

        LogInclude.Value |= (int)ConsoleLogType.LogLevels;
        // Only the LogLevels bits of the exclude mask are replaced, so other excluded types stay
        // excluded.
        LogExclude.Value = (LogExclude.Value & ~(int)ConsoleLogType.LogLevels) | (int)mask;
    }
}
