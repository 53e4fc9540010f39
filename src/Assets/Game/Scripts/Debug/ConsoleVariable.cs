/*
 * Declares an attribute that tags a field or property with a console name and description. It also
 * declares empty base classes for typed console variables, whose constructors are protected so
 * only subclasses can create them.
 */
using System;

public abstract class ConsoleVariable
{
    protected ConsoleVariable()
    {
    }
}

[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
public class ConsoleVariableAttribute : Attribute
{
    public string Name;
    public string Description;

    public ConsoleVariableAttribute(string name, string description)
    {
        Name = name;
        Description = description;
    }
}

public abstract class ConsoleVariable<T> : ConsoleVariable
{
    protected ConsoleVariable()
    {
    }
}
