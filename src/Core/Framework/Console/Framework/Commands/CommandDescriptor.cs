/*
 * Collects what a command needs at creation: the name and description from the attribute, plus the
 * bound method and its parameters. The attribute-only constructor leaves Method null and uses an
 * empty parameter array.
 */
using System;
using System.Reflection;

public struct CommandDescriptor
{
	public string           Name;
	public string           Description;
	public ConFlags         Flags;
	public MethodInfo       Method;
	public ParameterInfo[]  Parameters;

	public CommandDescriptor(ConCommandAttribute attribute, MethodInfo method)
		: this(attribute, method, method.GetParameters())
	{}

	public CommandDescriptor(ConCommandAttribute attribute)
		: this(attribute, null, EmptyArray<ParameterInfo>.Value)
	{}

	private CommandDescriptor(ConCommandAttribute attribute, MethodInfo method, ParameterInfo[] args)
	{
		Name         = attribute.Name;
		Description  = attribute.Description;
		// Every descriptor built by these constructors gets ReadOnly flags; nothing is read from
		// the attribute for this field.
		Flags        = ConFlags.ReadOnly;
		Method       = method;
		Parameters   = args;
	}
}
