/*
 * Describes one argument of a console command method by its position, with an optional name and an
 * optional converter type. Both shorter constructors call the full one and leave the missing value
 * null.
 */
using System;

public class ConCommandArgAttribute : ConCommandBaseAttribute
{
    public int Index;
    public string Name;
    public Type Converter;

    public ConCommandArgAttribute(int index, string name) : this(index, name, null)
    {
    }

    public ConCommandArgAttribute(int index, Type converter) : this(index, null, converter)
    {
    }

    public ConCommandArgAttribute(int index, string name, Type converter)
    {
        Index = index;
        Name = name;
        Converter = converter;
    }
}
