using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>
/// Loads the types marked with <see cref="ConsolePreloadAttribute"/> at startup: runs their static constructors, which create
/// their console variables, and registers their [ConCommand] methods as console commands.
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
            if (!type.IsDefined(typeof(ConsolePreloadAttribute), false))
                continue;
            RuntimeHelpers.RunClassConstructor(type.TypeHandle);
            CommandFactory.RegisterFromType(type);
        }
    }
}
