/*
 * Base for commands bound to a typed static method. The protected constructor reads
 * CommandFactory.CurrentDescriptor, so these classes must be created through
 * CommandFactory.Create. Init builds the delegate and the argument metadata, and subclasses extend
 * it to resolve a converter per parameter. Execute then checks the argument count and converts
 * each argument before calling the handler.
 */
using System;
using System.Reflection;

public class ConCommandDefault : ConCommandMethod<Action>
{
	/// <summary>
	/// Any arguments given to a parameterless command are ignored.
	/// </summary>
	public override void Execute(in CommandArgs args)
	{
		m_handler();
	}
}

public abstract class ConCommandMethod<TDelegate> : ConCommand where TDelegate : Delegate
{
	protected TDelegate     m_handler;
	private string          m_usage;
	private CommandArgInfo[] m_args;
	private int             m_requiredArgumentCount;

	public override Delegate CallSite => m_handler;
	public override string Usage => m_usage;
	public ArrayReader<CommandArgInfo> Args => m_args;

	/// <summary>
	/// Init is virtual and is called from this constructor. Subclass overrides therefore run before
	/// any subclass constructor body; the generic subclasses fill their converter fields this way.
	/// </summary>
	protected ConCommandMethod() : base(CommandFactory.CurrentDescriptor.Name, CommandFactory.CurrentDescriptor.Description, CommandFactory.CurrentDescriptor.Flags)
	{
		var desc = CommandFactory.CurrentDescriptor;
		Init(in desc, out var argsInfo);
		m_args = argsInfo.Info;
		m_requiredArgumentCount = argsInfo.RequiredArgumentCount;
		// argsInfo is a struct local, so CreateUsage fills its Usage field in place before it is
		// copied out.
		if (argsInfo.Usage == null)
			argsInfo.CreateUsage(desc.Name);
		m_usage = argsInfo.Usage;
	}

	protected virtual void Init(in CommandDescriptor desc, out CommandArgumentsDescriptor argsInfo)
	{
		m_handler = desc.Method.ToDelegate<TDelegate>();
		argsInfo = new CommandArgumentsDescriptor(desc.Parameters.Length);
		for (int i = 0; i < desc.Parameters.Length; i++)
		{
			argsInfo.Info[i] = new CommandArgInfo { Name = desc.Parameters[i].Name };
			if (desc.Parameters[i].HasDefaultValue)
			{
				argsInfo.DefaultValues[i] = desc.Parameters[i].DefaultValue;
			}
			else
			{
				// The required count ends up as one past the last parameter without a default.
				// Example: for (int a, float b = 1) the count is 1.
				argsInfo.RequiredArgumentCount = i + 1;
			}
		}

		foreach (var attr in desc.Method.GetCustomAttributes<ConCommandArgAttribute>())
		{
			// Attributes with an index outside the parameter range are skipped without notice.
			if (attr.Index >= 0 && attr.Index < argsInfo.Info.Length)
			{
				if (!string.IsNullOrEmpty(attr.Name))
					argsInfo.Info[attr.Index].Name = attr.Name;
				if (attr.Converter != null)
					argsInfo.Converters[attr.Index] = attr.Converter;
			}
		}
	}

	protected bool Validate(in CommandArgs args)
	{
		// Example: with 1 required and 2 total, passing 0 or 3 arguments prints the usage and the
		// handler is not called.
		if (args.Count < m_requiredArgumentCount || args.Count > m_args.Length)
		{
			Console_old.Log(m_usage, ConsoleLogType.Info);
			return false;
		}
		return true;
	}

	protected bool Convert<T>(ConverterInfo<T> converter, in CommandArgs args, int argIndex, out T result)
	{
		// A missing trailing argument takes the parameter's default value, or default(T) when the
		// parameter has none.
		if (argIndex >= args.Count)
		{
			result = converter.DefaultValue;
			return true;
		}

		var impl = converter.Converter;
		if (!impl.TryConvert(args[argIndex], out result, out var error))
		{
			// Converters that report failure without a message get a type-based one, such as
			// "Expected Int32".
			if (error == null)
				error = "Expected " + typeof(T).Name;
			Console_old.Log($"Argument {argIndex} ({m_args[argIndex]}) error: {error}", ConsoleLogType.Info);
			return false;
		}

		return true;
	}

	public static void GetConverter<T>(in CommandArgumentsDescriptor descriptor, int argIndex, out ConverterInfo<T> result)
	{
		var conv = descriptor.Converters[argIndex];
		var defVal = descriptor.DefaultValues[argIndex];
		// A custom converter type needs a parameterless constructor and must derive from
		// ConConverter<T>; each command creates its own instance.
		if (conv != null)
			result.Converter = (ConConverter<T>) Activator.CreateInstance(conv);
		else
			result.Converter = CommandFactory.GetDefaultConverter<T>();
		// A stored default is unboxed to T. A missing or null default becomes default(T).
		result.DefaultValue = defVal == null ? default : (T)defVal;
	}
}
