using UnityEngine;

public readonly struct BrainPort
{
    public readonly AiNode Node;
    public readonly AiNodeReflection.Port Description;

    /// <summary>
    /// Identifier of port, it is the node field name
    /// </summary>
    public string Id => Description.Id;

    /// <summary>
    /// Name of port, e.g. "Trigger when completed"
    /// </summary>
    public string Name => Description.Name;

    /// <summary>
    /// Indicates if the output field or property is an array
    /// </summary>
    public bool IsArray => Description.IsArray;

    /// <summary>
    /// Indicates if length of output array can be resized in the editor
    /// </summary>
    public bool IsDynamicArray => Description.IsDynamicArray;

    /// <summary>
    /// Target node of this port
    /// <para>For array ports, returns the first element</para>
    /// </summary>
    public AiNode Target
    {
        get => Description.Accessor.GetTarget(Node);
        set => Description.Accessor.SetTarget(Node, value);
    }

    /// <summary>
    /// Indiceates length of port array
    /// <para>For non-array ports its always 1</para>
    /// </summary>
    public int ArraySize
    {
        get => Description.Accessor.GetArraySize(Node);
        set => Description.Accessor.SetArraySize(Node, value);
    }

    /// <summary>
    /// Gets or sets port's target
    /// <para>The index can only be set for dynamic arrays</para>
    /// </summary>
    public AiNode this[int index]
    {
        get => Description.Accessor.GetElement(Node, index);
        set => Description.Accessor.SetElement(Node, index, value);
    }

    public BrainPort(AiNode node, AiNodeReflection.Port description)
    {
        Node = node;
        Description = description;
    }

    /// <summary>
    /// Sets target node for singular port
    /// </summary>
    public void SetTarget(AiNode target)
    {
        Description.Accessor.SetTarget(Node, target);
    }

    /// <summary>
    /// Sets length of port array
    /// </summary>
    public void SetArraySize(int arraySize)
    {
        Description.Accessor.SetArraySize(Node, arraySize);
    }

    /// <summary>
    /// Sets target node for port array element
    /// <para>If port has singular type, the element index is ignored</para>
    /// </summary>
    public void SetElement(int elementIndex, AiNode element)
    {
        Description.Accessor.SetElement(Node, elementIndex, element);
    }

    /// <summary>
    /// Clears the target or array
    /// </summary>
    public void Clear()
    {
        if (IsDynamicArray)
        {
            SetArraySize(0);
        }
        else if (IsArray)
        {
            for (int i = ArraySize - 1; i >= 0; i--)
                SetElement(i, null);
        }
        else
        {
            SetTarget(null);
        }
    }
}
