using System;
using UnityEngine;

public readonly struct BrainParameter
{
    public readonly AiNode Node;
    public readonly AiNodeReflection.Parameter Description;

    /// <summary>
    /// Identifier of parameter, it is the field name marked with <see cref="ParameterAttribute"/>
    /// </summary>
    public string Id => Description.Id;

    /// <summary>
    /// Name of parameter
    /// </summary>
    public string Name => Description.Name;

    /// <summary>
    /// Data type of parameter
    /// </summary>
    public Type Type => Description.Type;

    /// <summary>
    /// Default parameter value
    /// </summary>
    public object DefaultValue
    {
        get => Description.Field.GetValue(Node);
        set => Description.Field.SetValue(Node, value);
    }

    public BrainParameter(AiNode node, AiNodeReflection.Parameter description)
    {
        Node = node;
        Description = description;
    }

    /// <summary>
    /// Resets default value of parameter to the value held by new instance of node which owns the parameter
    /// </summary>
    public void Reset()
    {
        var instance = (AiNode)Activator.CreateInstance(Node.GetType());
        var value = Description.Field.GetValue(instance);
        Description.Field.SetValue(Node, value);
    }

    /// <summary>
    /// Sets default parameter value
    /// </summary>
    public void SetDefaultValue(object value)
    {
        Description.Field.SetValue(Node, value);
    }
}
