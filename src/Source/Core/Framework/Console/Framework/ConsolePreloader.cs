using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>
/// Loads the console at startup: runs the static constructors of the types marked with <see cref="ConsolePreloadAttribute"/>,
/// which create their console variables, and registers the [ConCommand] methods of every type (Console_old's too) as commands,
/// then runs the `+` commands of the command line.
/// </summary>
public static class ConsolePreloader
{
    private static bool m_loaded;

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    public static void Preload()
    {
        if (m_loaded)
            return;
        m_loaded = true;
        foreach (var type in typeof(ConsolePreloadAttribute).Assembly.GetTypes())
        {
            if (type.IsDefined(typeof(ConsolePreloadAttribute), false))
                RuntimeHelpers.RunClassConstructor(type.TypeHandle);
            CommandFactory.RegisterFromType(type);
        }
        ConsoleHelper.ParseCommandLine();
    }
}
