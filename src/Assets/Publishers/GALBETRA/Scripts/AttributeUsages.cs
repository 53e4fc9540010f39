/*
 * Declares a method attribute that records the command Type it is given.
 */
using System;

[AttributeUsage(AttributeTargets.Method)]
public class CommandTypeAttribute : Attribute
{
    public Type CommandType;

    public CommandTypeAttribute(Type commandType)
    {
        CommandType = commandType;
    }
}
