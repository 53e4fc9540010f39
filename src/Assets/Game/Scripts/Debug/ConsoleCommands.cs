/*
 * Keeps the console's command table and the parsers for variable types. Commands live in a growing
 * array of slots found by case-insensitive name. Registering an existing name overwrites its slot
 * in place and raises its version, so slot handles stay valid. Variables are registered as getter
 * and setter pairs, wrapped in a handler that prints the value or parses and sets a new one. The
 * static constructor installs handlers for bool, float, int and string before any lookup.
 */
using System;
using System.Collections.Generic;

public static class ConsoleStore
{
    /// <summary>
    /// One slot's contents. Version counts registrations of the name, starting at 1 for the first
    /// one.
    /// </summary>
    public struct CommandInfo
    {
        public string Name;
        public string Description;
        public int Version;
        public ConsoleCommandDelegate Handler;
    }

    static int m_commandSlotCount = 0;
    /// <summary>
    /// Has room for 128 commands at first; EnsureCapacity is called with the new count before a
    /// slot beyond that is used.
    /// </summary>
    static CommandInfo[] m_commandSlots = new CommandInfo[128];
    /// <summary>
    /// Names compare ignoring case, so "Volume" and "volume" share one slot.
    /// </summary>
    static Dictionary<string, ConsoleCommandSlot> m_commandSlotLookup = new Dictionary<string, ConsoleCommandSlot>(128, StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Maps a value type to its TypeHandler&lt;T&gt;, stored as object and cast back on lookup.
    /// </summary>
    static Dictionary<Type, object> m_typeHandlers = new Dictionary<Type, object>(16);

    public static DictionaryReader<string, ConsoleCommandSlot> Commands => m_commandSlotLookup;
    public static DictionaryReader<Type, object> TypeHandlers => m_typeHandlers;

    static ConsoleStore()
    {
        // Init type handlers
        SetTypeHandler<bool>(new TypeHandlerBool());
        SetTypeHandler<float>(new TypeHandlerFloat());
        SetTypeHandler<int>(new TypeHandlerInt());
        SetTypeHandler<string>(new TypeHandlerString());
    }

    public static void SetTypeHandler<T>(TypeHandler<T> handler)
    {
        // Passing null removes the handler for T, after which Register<T> throws for that type.
        if(handler == null)
            m_typeHandlers.Remove(typeof(T));
        else
            m_typeHandlers[typeof(T)] = handler;
    }

    public static bool TryGetTypeHandler<T>(out TypeHandler<T> handler)
    {
        if (m_typeHandlers.TryGetValue(typeof(T), out object obj))
        {
            // The cast holds because SetTypeHandler<T> only stores a TypeHandler<T> under
            // typeof(T).
            handler = (TypeHandler<T>)obj;
            return true;
        }

        handler = null;
        return false;
    }

    public static CommandInfo GetCommand(ConsoleCommandSlot slot)
    {
        return m_commandSlots[slot.Index];
    }

    /// <summary>
    /// Returns a reference into the slot array so the caller fills the slot in place. A new name
    /// takes the next index; for example, the 129th command gets index 128. The array is grown
    /// before the reference is taken, so the reference points into the current array.
    /// </summary>
    private static ref CommandInfo GetOrCreateSlot(string name)
    {
        if(!m_commandSlotLookup.TryGetValue(name, out ConsoleCommandSlot slot))
        {
            slot = new ConsoleCommandSlot(m_commandSlotCount++);
            ArrayHelper.EnsureCapacity(ref m_commandSlots, m_commandSlotCount);
            m_commandSlotLookup.Add(name, slot);
        }

        return ref m_commandSlots[slot.Index];
    }

    /// <summary>
    /// Throws InvalidOperationException when no handler exists for T, so a bad type fails at
    /// registration rather than when the command is typed.
    /// </summary>
    public static void Register<T>(string name, string description, Func<T> getter, Action<T> setter)
    {
        if (!TryGetTypeHandler<T>(out TypeHandler<T> handler))
        {
            throw new InvalidOperationException($"Type handler for type {typeof(T).Name} not found");
        }

        RegisterCommand(name, description, (arg) => VariableCommandHandler(arg, getter, setter, handler));
    }

    public static void Register<T>(string name, string description, T defaultValue)
    {
        // Both lambdas capture the parameter defaultValue, which becomes the variable's storage:
        // setting it changes what the getter returns.
        Register(name, description, () => defaultValue, (x) => defaultValue = x);
    }

    public static void RegisterCommand(string name, string description, ConsoleCommandDelegate handler)
    {
        // The slot is replaced as a whole, but Version is read from its old contents first.
        // Re-registering "clear" therefore moves it from version 1 to 2.
        ref CommandInfo info = ref GetOrCreateSlot(name);
        info = new CommandInfo()
        {
            Name = name,
            Description = description,
            Handler = handler,
            Version = info.Version + 1,
        };
    }

    public static void RegisterCommand<T1>(string name, string description, Action<T1> handler)
    {
    }

    public static void RegisterCommand<T1, T2>(string name, string description, Action<T1, T2> handler)
    {
    }

    /// <summary>
    /// With a second word, the handler parses and sets the value, then echoes it as read back
    /// through the getter. That read-back can differ from the parsed value if the setter adjusts
    /// it. With only the name, it prints the current value. Words after the second are ignored.
    /// </summary>
    static void VariableCommandHandler<T>(ConsoleCommandArgs arg, Func<T> getter, Action<T> setter, TypeHandler<T> typeHandler)
    {
        if (arg.Args.Length > 1)
        {
            if (setter == null)
            {
                Console.WriteLine($"Error setting {arg.Args[0]}, variable is read-only");
                return;
            }

            if (typeHandler.TryParse(arg.Args[1], out T value))
            {
                setter(value);

                // A write-only variable echoes the parsed value instead.
                T actualValue = getter != null ? getter() : value;
                Console.WriteLine($"{arg.Args[0]} set to {typeHandler.ToString(actualValue)}");
            }
            else
            {
                Console.WriteLine($"Error setting {arg.Args[0]}, cannot parse '{arg.Args[1]}' as {typeof(T).Name}");
            }
            
        }
        else
        {
            if (getter != null)
            {
                Console.WriteLine(typeHandler.ToString(getter()));
            }
            else
            {
                Console.WriteLine($"Error getting {arg.Args[0]}, variable is write-only");
            }
        }
    }
}


/// <summary>
/// Handle holding a command's index in the slot array. Re-registering a name reuses its index, so a
/// handle keeps pointing at the same command.
/// </summary>
public readonly struct ConsoleCommandSlot
{
    public readonly int Index;

    public ConsoleCommandSlot(int index)
    {
        Index = index;
    }
}
