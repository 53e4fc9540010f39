/*
 * Registers the clear command at subsystem registration; running it empties the console output
 * through Console.Clear.
 */
using UnityEngine;

public class ConsoleBasicCommands
{
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    static void Init()
    {
        ConsoleStore.RegisterCommand("clear", "Clears the console history", (x) => Console.Clear());
    }
}
