/*
 * Adds a call target and usage text to console entries. ConCommandCustom serves methods that take
 * the raw CommandArgs by reference. It wraps the method in a CommandDelegate, passes the arguments
 * through unparsed, and uses the description as its usage text.
 */
using System;
using System.Reflection;

public abstract class ConCommand : ConBase
{
	public abstract Delegate CallSite { get; }
	public abstract string Usage { get; }
	public virtual MethodInfo Method => CallSite.Method;

	public ConCommand(string name, string description, ConFlags flags)
		: base(name, description, flags)
	{}
}

public class ConCommandCustom : ConCommand
{
	public readonly CommandDelegate Handler;
	public override Delegate CallSite => Handler;
	public override string Usage => Description;

	/// <summary>
	/// This is the constructor that CommandFactory's Activator call reaches, so CurrentDescriptor
	/// must be set before it runs.
	/// </summary>
	public ConCommandCustom() : this(CommandFactory.CurrentDescriptor) {}

	public ConCommandCustom(in CommandDescriptor desc)
		: this(desc.Name, desc.Description, desc.Flags, desc.Method.ToDelegate<CommandDelegate>()) {}

	public ConCommandCustom(string name, string description, ConFlags flags, CommandDelegate handler)
		: base(name, description, flags)
	{
		Handler = handler;
	}

	public override void Execute(in CommandArgs args)
	{
		// No count check or conversion happens here; the handler gets the arguments exactly as
		// typed.
		Handler(args);
	}
}
