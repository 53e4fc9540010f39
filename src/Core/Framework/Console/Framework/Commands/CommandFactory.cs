/*
 * Turns static methods marked with ConCommandAttribute into console command objects.
 * RegisterFromType wraps each marked method in a CommandDescriptor. FindCommandType then picks a
 * command class: an explicit CommandTypeAttribute wins, otherwise the parameter count decides, or
 * a single by-ref CommandArgs parameter selects ConCommandCustom. The class is instantiated
 * through Activator.CreateInstance while CurrentDescriptor holds the descriptor, because the
 * parameterless constructors of the command classes read it from there. Default argument
 * converters are stored per type and are filled in the static constructor for CharSpan, float,
 * int, bool and their nullable forms.
 */
using System;
using System.Reflection;

public static class CommandFactory
{
	/// <summary>
	/// One static field per closed T acts as a type-keyed lookup without a dictionary. Instance
	/// stays null for any type that was never registered.
	/// </summary>
	public static class DefaultConverter<T>
	{
		public static ConConverter<T> Instance;
	}

	/// <summary>
	/// The index equals the method's parameter count. Entries 1 to 4 are open generics that
	/// FindCommandType closes over the method's parameter types.
	/// </summary>
	public static Type[] GenericCommandTypes =
	{
		/*00*/ typeof(ConCommandDefault),
		/*01*/ typeof(ConCommand<>),
		/*02*/ typeof(ConCommand<,>),
		/*03*/ typeof(ConCommand<,,>),
		/*04*/ typeof(ConCommand<,,,>),
	};

	public static CommandDescriptor CurrentDescriptor { get; private set; }

	static CommandFactory()
	{
		SetDefaultConverter<CharSpan>(new ConConverterCharSpan());
		SetDefaultAndNullableConverter<float>(new ConConverterFloat());
		SetDefaultAndNullableConverter<int>(new ConConverterInt());
		SetDefaultAndNullableConverter<bool>(new ConConverterBool());
	}

	public static void SetDefaultConverter<T>(ConConverter<T> converter)
	{
		DefaultConverter<T>.Instance = converter;
	}

	public static void SetDefaultAndNullableConverter<T>(ConConverter<T> converter) where T : struct
	{
		DefaultConverter<T>     .Instance = converter;
		// The nullable converter wraps the same instance, so text such as "5" for int? is parsed
		// by the int converter.
		DefaultConverter<T?>    .Instance = new ConConverterNullable<T>(converter);
	}

	public static ConConverter<T> GetDefaultConverter<T>()
	{
		return DefaultConverter<T>.Instance;
	}

	public static void RegisterFromType(Type type)
	{
		foreach( var method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic) )
		{
			var attribute = method.GetCustomAttribute<ConCommandAttribute>();
			if (attribute != null)
			{
				// The returned command is not kept here; it stays reachable because the ConBase
				// constructor adds every instance to the global name table.
				Create(method, attribute);
			}
		}
	}

	public static ConCommand Create(MethodInfo method, ConCommandAttribute attr)
	{
		CommandDescriptor desc = new CommandDescriptor(attr, method);
		return Create(in desc);
	}

	public static ConCommand Create(in CommandDescriptor desc)
	{
		Type commandType = FindCommandType(in desc);
		if (commandType == null)
		{
			UnityEngine.Debug.Log(string.Format("Cannot determine command type for method: {0}.{1}, max supported argument count: {2}",
				desc.Method.DeclaringType.Name, desc.Method.Name, GenericCommandTypes.Length - 1));
			return null;
		}

		return Create(commandType, in desc);
	}

	public static Type FindCommandType(in CommandDescriptor desc)
	{
		var cmdType = desc.Method.GetCustomAttribute<CommandTypeAttribute>();
		if( cmdType != null )
		{
			return cmdType.CommandType;
		}

		if (desc.Parameters.Length == 0)
		{
			return GenericCommandTypes[0];
		}

		if (desc.Parameters.Length == 1 && desc.Parameters[0].ParameterType == typeof(CommandArgs).MakeByRefType() )
		{
			return typeof(ConCommandCustom);
		}

		// Example: a method (int, float) selects entry 2 and yields ConCommand<int, float>. A null
		// result is reported by Create, which then returns null.
		return GenericCommandTypes.At(desc.Parameters.Length)?.MakeGenericType(desc.Parameters.GetParameterTypes());
	}

	public static ConCommand Create<TCommandType>(in CommandDescriptor desc) where TCommandType : ConCommand, new()
	{
		return Create(typeof(TCommandType), in desc);
	}

	public static ConCommand Create(Type commandType, in CommandDescriptor desc)
	{
		// The previous value is saved and restored in finally. This way a command constructor that
		// creates another command does not clobber the outer descriptor, and the value is restored
		// even if the constructor throws.
		var prevDescriptor = CurrentDescriptor;
		CurrentDescriptor = desc;
		try
		{
			return (ConCommand) Activator.CreateInstance(commandType);
		}
		finally
		{
			CurrentDescriptor = prevDescriptor;
		}
	}
}
