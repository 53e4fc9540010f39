using System;

/// <summary>The arguments the game was started with (the first one is the program).</summary>
public static class CommandLineArguments
{
    private static string[] m_arguments;

    public static string[] Arguments => m_arguments ??= Environment.GetCommandLineArgs();
}
