using System;

/// <summary>
/// Return value used to signal current node status to AiThread
/// </summary>
public struct AiResult
{
    public static readonly AiResult None = new AiResult(AiResultKind.None);
    public static readonly AiResult Progress = new AiResult(AiResultKind.Progress);
    public static readonly AiResult Success = new AiResult(AiResultKind.Success);
    public static readonly AiResult Failure = new AiResult(AiResultKind.Failure);

    /// <summary>
    /// The child node that will redirect from this node.
    /// </summary>
    public readonly AiNode ChildNode;

    public readonly AiResultKind Kind;

    public bool Completed => Kind == AiResultKind.Success || Kind == AiResultKind.Failure;

    public AiResult(AiResultKind kind, AiNode childNode = null)
    {
        Kind = kind;
        ChildNode = childNode;
    }

    /// <summary>
    /// Blocks this node until one of the child nodes has finished.
    /// </summary>
    /// <param name="childNode">The child node which this node has to wait on. Will be put onto the stack and run.</param>
    /// <param name="restart">If true, restart the child and its children if it is already on the stack.</param>
    public AiResult(AiNode childNode, bool restart = false)
    {
        Kind = restart ? AiResultKind.RestartChild : AiResultKind.Child;
        ChildNode = childNode;
    }

    /// <summary>
    /// Blocks this node until one of the child nodes has finished.
    /// </summary>
    /// <param name="childNode">The child node which this node has to wait on. Will be put onto the stack and run.</param>
    public static AiResult Child(AiNode childNode)
    {
        return new AiResult(AiResultKind.Child, childNode);
    }

    /// <summary>
    /// Blocks this node until one of the child nodes has finished, restarting the child and its children if it is already on the stack.
    /// </summary>
    /// <param name="childNode">The child node which this node has to wait on. Will be put onto the stack and run.</param>
    public static AiResult RestartChild(AiNode childNode)
    {
        return new AiResult(AiResultKind.RestartChild, childNode);
    }

    public static implicit operator AiResult(bool value)
    {
        return value ? Success : Failure;
    }

    public static implicit operator AiResult(AiNode node)
    {
        return node != null ? Child(node) : None;
    }
}
