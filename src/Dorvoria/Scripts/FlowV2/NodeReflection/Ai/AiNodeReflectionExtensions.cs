/*
 * Extension methods that pair a node with the cached descriptor of its runtime type. Each returned
 * collection is a view that joins this node instance to one of that descriptor's specification
 * arrays.
 */
using UnityEngine;

public static class AiNodeReflectionExtensions
{
    public static AiNodeReflection GetDescriptor(this AiNode node)
    {
        // The lookup uses the concrete runtime type, so each subclass gets its own descriptor, and
        // later calls for the same type reuse the cached one.
        return AiNodeReflection.Get(node.GetType());
    }

    public static BrainPortCollection GetOutputPorts(this AiNode node)
    {
        var desc = node.GetDescriptor();
        return new BrainPortCollection(node, desc.OutputPorts);
    }

    public static BrainVariableCollection GetVariables(this AiNode node)
    {
        var desc = node.GetDescriptor();
        return new BrainVariableCollection(node, desc.Variables);
    }

    public static BrainParameterCollection GetParameters(this AiNode node)
    {
        var desc = node.GetDescriptor();
        return new BrainParameterCollection(node, desc.Parameters);
    }
}
