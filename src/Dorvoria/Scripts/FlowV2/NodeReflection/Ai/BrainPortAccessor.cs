/*
 * Reads and writes a node's output-port targets through delegates built from the port's FieldInfo,
 * hiding whether the port is a single node field or a node array. The array variant treats element
 * 0 as the target and resizes by replacing the whole array, which it can do only when IsDynamic.
 * The field variant reports a fixed size of one.
 */
using System;
using System.Reflection;
using UnityEngine;

public abstract class BrainPortAccessor
{
    /// <summary>
    /// Fixed at construction; for the array accessor it decides whether a setter delegate is built,
    /// and so whether SetArraySize is allowed.
    /// </summary>
    public readonly bool IsDynamic;

    public abstract AiNode GetTarget(AiNode node);
    public abstract void SetTarget(AiNode node, AiNode target);
    public abstract int GetArraySize(AiNode node);
    public abstract void SetArraySize(AiNode node, int arraySize);
    public abstract AiNode GetElement(AiNode node, int elementIndex);
    public abstract void SetElement(AiNode node, int elementIndex, AiNode target);

    protected BrainPortAccessor(bool isDynamic)
    {
        IsDynamic = isDynamic;
    }
}

public class BrainPortAccessorArray : BrainPortAccessor
{
    public readonly FieldInfo Field;

    private Accessor<AiNode, AiNode[]> m_accessor;
    public Accessor<AiNode, AiNode[]> Accessor
    {
        get
        {
            // The delegates are built once, on the first use that finds Getter still null, and are
            // then reused.
            if (m_accessor.Getter == null)
            {
                m_accessor = new Accessor<AiNode, AiNode[]>(Field.ToGetter<AiNode, AiNode[]>(), IsDynamic ? Field.ToSetter<AiNode, AiNode[]>() : null);
            }
            return m_accessor;
        }
    }

    public BrainPortAccessorArray(FieldInfo field, bool isDynamic) : base(isDynamic)
    {
        Field = field;
    }

    public override int GetArraySize(AiNode node)
    {
        return this.Accessor.Getter(node).Length;
    }

    public override void SetArraySize(AiNode node, int arraySize)
    {
        if (this.Accessor.Setter != null)
        {
            var arr = this.Accessor.Getter(node);
            // Array.Resize allocates a new array and copies the kept elements, so the result must
            // be written back through the setter. For example, growing 3 to 5 keeps elements 0-2
            // and leaves 3 and 4 null, while shrinking drops the tail.
            Array.Resize(ref arr, arraySize);
            this.Accessor.Setter(node, arr);
        }
        else
        {
            throw new InvalidOperationException("Port has fixed size of " + GetArraySize(node));
        }
    }

    public override AiNode GetElement(AiNode node, int elementIndex)
    {
        return this.Accessor.Getter(node)[elementIndex];
    }

    public override void SetElement(AiNode node, int elementIndex, AiNode target)
    {
        // Writes into the array instance the getter returns, so no setter is needed and fixed-size
        // ports still accept element changes.
        this.Accessor.Getter(node)[elementIndex] = target;
    }

    public override AiNode GetTarget(AiNode node)
    {
        return GetElement(node, 0);
    }

    public override void SetTarget(AiNode node, AiNode target)
    {
        SetElement(node, 0, target);
    }
}

public class BrainPortAccessorField : BrainPortAccessor
{
    public readonly FieldInfo Field;

    private Accessor<AiNode, AiNode> m_accessor;
    public Accessor<AiNode, AiNode> Accessor
    {
        get
        {
            if (m_accessor.Getter == null)
            {
                m_accessor = Field.ToAccessor<AiNode, AiNode>();
            }
            return m_accessor;
        }
    }

    public BrainPortAccessorField(FieldInfo field) : base(false)
    {
        Field = field;
    }

    public override AiNode GetTarget(AiNode node)
    {
        return this.Accessor.Getter(node);
    }

    public override void SetTarget(AiNode node, AiNode target)
    {
        this.Accessor.Setter(node, target);
    }

    public override int GetArraySize(AiNode node)
    {
        return 1;
    }

    public override AiNode GetElement(AiNode node, int elementIndex)
    {
        // Indices other than 0 yield null instead of throwing, and SetElement below ignores them,
        // matching the reported size of one.
        if (elementIndex != 0)
        {
            return null;
        }
        return GetTarget(node);
    }

    public override void SetArraySize(AiNode node, int arraySize)
    {
        throw new InvalidOperationException("Port has fixed size of 1");
    }

    public override void SetElement(AiNode node, int elementIndex, AiNode target)
    {
        if (elementIndex == 0)
        {
            SetTarget(node, target);
        }
    }
}
