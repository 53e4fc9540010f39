using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An AI Tree process that will be run by the tree and control the process of this iteration.
/// </summary>
public class AiThread
{
    /// <summary>
    /// Marks a thread as processing for the lifetime of a using block. Disposing drains the
    /// thread's queued events, so nested processing on the same thread is rejected rather than
    /// allowed to alter the stack mid-drain.
    /// </summary>
    private struct ProcessingToken : System.IDisposable
    {
        private AiThread m_previous;

        public ProcessingToken(AiThread currentThread)
        {
            if (currentThread.m_isProcessing)
                throw new System.InvalidOperationException("Processing is already in progress");

            // Threads can process inside each other, for example when a child starts from
            // SpawnThread. The previous value is restored on dispose, so Current always names the
            // innermost thread.
            m_previous = m_current;

            m_current = currentThread;
            m_current.m_isProcessing = true;
        }

        public void Dispose()
        {
            // The flag is reset and Current restored even if an event handler throws; otherwise
            // the thread would refuse all later processing.
            try
            {
                m_current.StopProcessing();
            }
            finally
            {
                m_current.m_isProcessing = false;
                m_current = m_previous;
            }
        }
    }

    private static AiThread m_current;

    private bool m_isProcessing;
    private string m_name;
    private AiNode m_startNode;
    private object m_context;
    private AiThread m_parent;
    private AiResultKind m_status;

    public int StackSize => m_stack.Count;
    public ArrayReader<AiNodeData> Stack => m_stack.Data;
    public AiResultKind Status => m_status;
    public object Context => m_context;
    public string Name => m_name;

    public int MaxLoopCount { get => m_maxLoopCount; set => m_maxLoopCount = value; }

    /// <summary>
    /// Gets the index of the node that is currently being processed, or -1 if
    /// no node is being processed.
    /// </summary>
    /// <remarks>
    /// Useful for debugging purposes and in decorators to check what child node is running so you can
    /// know which child that returned at OnChildFinished
    /// </remarks>
    public int ProcessingNodeIndex => m_currentNodeIndex;

    /// <summary>
    /// Represents the parent AiThread, if any.
    /// </summary>
    public AiThread Parent => m_parent;
    /// <summary>
    /// Represents the node index in the parent thread for the node
    /// that this thread is a blocking child off.
    /// </summary>
    public int OwnerNodeIndex => m_ownerNodeIndex;
    public ListReader<AiThread> Children => m_children;

    private int m_currentNodeIndex = -1;

    private int m_maxLoopCount = 1000;

    private int m_ownerNodeIndex = -1;

    private AiStack m_stack = new AiStack(32);
    private Queue<AiEvent> m_events = new Queue<AiEvent>(32);
    private List<AiThread> m_children = new List<AiThread>();

    public static AiThread Current => m_current;

    /// <summary>
    /// Starts an AiProcess and runs its first tick.
    /// </summary>
    /// <param name="rootNode">First node to start running. This will create the behaviour stack.</param>
    /// <param name="context"></param>
    public void Start(string name, AiNode rootNode, object context)
    {
        // Ownerless root thread: with no parent, running out of nodes leaves the thread idle
        // instead of returning it to the pool.
        Start(name, rootNode, context, null, -1);
    }

    private void Start(string name, AiNode rootNode, object context, AiThread parent, int ownerNodeIndex)
    {
        // A non-empty stack means the thread is running. Stop it or let it finish before starting
        // it again.
        if (m_stack.Count > 0)
            throw new System.InvalidOperationException("Cannot start thread, it's already running");

        m_name = name;
        m_context = context;
        m_parent = parent;
        m_ownerNodeIndex = ownerNodeIndex;
        m_startNode = rootNode;
        m_status = AiResultKind.Progress;

        // The root runs under a token, so events sent during OnStart are queued and handled after
        // the first result is applied.
        using (StartProcessing())
        {
            HandleNode(rootNode, 0, StartNode(rootNode));
        }
    }

    public void Stop()
    {
        SendEvent(AiNodeId.Null, new AiEventArgs(AiEventKind.SystemStop, null));
    }

    public void Restart()
    {
        // This also rejects a thread started with a null context, because the check only looks at
        // the context.
        if (m_context == null)
            throw new System.InvalidOperationException("Cannot call Restart when not initialized, call start first");

        SendEvent(AiNodeId.Null, new AiEventArgs(AiEventKind.SystemRestart, null));
    }

    /// <summary>
    /// Spawns a thread as child of this thread, which will remember the owner node index so it can return events back to the owner node
    /// using <see cref="AiNode.OnEvent(AiEventArgs)"/>.
    /// </summary>
    public void SpawnThread(string name, AiNode rootNode, int ownerNodeIndex)
    {
        // Flags the owner's slot so that popping it in StopNode also stops the threads it spawned.
        m_stack.Data[ownerNodeIndex].OwnsThreads = true;

        var newThread = AiThreadPool.Instance.Obtain();
        m_children.Add(newThread);

        // The child shares this thread's context and runs its first tick now, before SpawnThread
        // returns.
        newThread.Start(name, rootNode, m_context, this, ownerNodeIndex);
    }

    /// <summary>
    /// Gets child threads owned by the node at <paramref name="ownerNodeIndex"/>.
    /// </summary>
    /// <param name="ownerNodeIndex">Node index created new threads using <see cref="SpawnThread(string, AiNode, int)"/>.</param>
    public AiThreadEnumerator GetChildren(int ownerNodeIndex) => new AiThreadEnumerator(m_children, ownerNodeIndex);

    private void OnThreadStopped(AiThread childThread, int ownerNodeIndex)
    {
        // Built before the child's status is reset below, so the owner learns how the child ended.
        var eventArgs = new AiEventArgs(
            GetThreadEventKind(childThread.Status),
            childThread.m_startNode);

        if (m_children.Remove(childThread))
        {
            // The owner node may already have been removed from the stack.
            if (m_stack.Count > ownerNodeIndex)
            {
                // The event targets the slot's current version, so a node that later takes this
                // slot will not receive it.
                SendEvent(m_stack.GetNodeId(ownerNodeIndex), eventArgs);
            }

            // Resets the child to a blank state before it goes back to the pool, so the next
            // Obtain can Start it.
            childThread.m_status = AiResultKind.None;
            childThread.m_stack.Clear();
            childThread.m_events.Clear();
            childThread.m_children.Clear();
            childThread.m_parent = null;
            childThread.m_ownerNodeIndex = -1;
            childThread.m_context = null;
            childThread.m_startNode = null;

            AiThreadPool.Instance.Return(childThread);
        }
        else
        {
            Debug.LogError("Error removing child AiThread, thread not found");
        }
    }

    public void SendUserEvent(int nodeIndex, object eventArgs)
    {
        SendEvent(m_stack.GetNodeId(nodeIndex), new AiEventArgs(AiEventKind.User, eventArgs));
    }

    private void SendEvent(AiNodeId node, AiEventArgs args)
    {
        m_events.Enqueue(new AiEvent(node, args));
        // NOTE: Don't double-invoke OnEvent if the event is sent via OnTick, defer until StopProcessing
        //       Because calling ProcessEvents directly might corrupt the stack if we're already processing
        if (!m_isProcessing)
        {
            // Outside processing, the event is handled right away by opening and closing a token.
            StartProcessing().Dispose();
        }
    }

    /// <summary>
    /// Ticks all active nodes and child processes.
    /// </summary>
    public void TickNodes()
    {
        // Tick children in reverse to prevent their removal from causing threads to skip a tick
        for (var i = m_children.Count - 1; i >= 0; i = Math.Min(i, m_children.Count) - 1)
        {
            m_children[i].TickNodes();
        }

        // Child threads are ticked before this thread's own nodes.
        for (var i = 0; i < m_stack.Count; ++i)
        {
            TickNode(i, ref m_stack.Data[i]);
        }
    }

    private void TickNode(int nodeIndex, ref AiNodeData data)
    {
        var time = Time.time;
        var interval = data.Node.TickInterval;
        if (time >= data.LastTickTime + interval)
        {
            using (StartProcessing())
            {
                // Don't just set LastTickTime to [now], we need to compensate for the frame time otherwise nodes
                // will "drift" and only update a tiny tiny bit less than what it requested.
                // However, we also don't want to update [interval] amount of times regardless of how much [time] has passed, so we can only add the remainder
                var remainder = interval > 0 ? (time - data.LastTickTime) % interval : 0f;
                data.LastTickTime = time - remainder;
                var result = InvokeTick(nodeIndex, data.Node);

                HandleNode(data.Node, nodeIndex, result);
            }
        }
    }

    private ProcessingToken StartProcessing()
    {
        return new ProcessingToken(this);
    }

    private void StopProcessing()
    {
        // One loop budget is shared by every event in this drain, so MaxLoopCount bounds the total
        // work per drain and not the work per event.
        var nextTick = 0;

        while (m_events.Count > 0)
        {
            var evt = m_events.Dequeue();
            if (HandleSystemEvents(evt.Args))
                continue;

            // Events for slots already popped or reused by another node are dropped. This is
            // checked by index and then by slot version.
            if (evt.Id.NodeIndex >= m_stack.Count)
                continue;

            var nodeIndex = evt.Id.NodeIndex;
            ref var slot = ref m_stack.Data[nodeIndex];
            if (slot.SlotVersion == evt.Id.SlotVersion)
            {
                HandleNode(slot.Node, evt.Id.NodeIndex, InvokeEvent(nodeIndex, slot.Node, evt.Args), ref nextTick);
            }
        }

        // If we should down due to running out of nodes in a child thread parent needs to free this thread
        if (m_stack.Count == 0 && m_parent != null)
        {
            m_parent.OnThreadStopped(this, m_ownerNodeIndex);
        }
    }

    private bool HandleSystemEvents(AiEventArgs args)
    {
        var stop = args.Kind == AiEventKind.SystemStop;
        if (stop)
        {
            // Stopping from index 0 pops every node, and each OnStop runs top-down.
            StopNode(0);
            m_status = AiResultKind.None;
            m_events.Clear();
            return true;
        }

        var restart = args.Kind == AiEventKind.SystemRestart;
        if (restart)
        {
            StopNode(0);
            m_events.Clear();
            m_status = AiResultKind.Progress;

            // A restart reuses the root from the last Start and clears any events still queued.
            HandleNode(m_startNode, 0, StartNode(m_startNode));
            return true;
        }

        return false;
    }

    private void HandleNode(AiNode node, int nodeIndex, AiResult result)
    {
        // Without a shared counter, the loop limit applies to this single call.
        int dummy = 0;
        HandleNode(node, nodeIndex, result, ref dummy);
    }

    private void HandleNode(AiNode node, int nodeIndex, AiResult result, ref int loopCount)
    {
        while(loopCount < MaxLoopCount)
        {
            loopCount += 1;
            switch (result.Kind)
            {
                case AiResultKind.None:
                    Log("NO CHANGE", result, node);
                    // Nothing has happened, do not alter stack
                    return;
                case AiResultKind.Success:
                case AiResultKind.Failure:
                    Log(result.Kind == AiResultKind.Success ? "SUCCESS" : "FAILURE", result, node);
                    // Remove node + all children, then set parent status if available
                    // Stop the child nodes
                    StopNode(nodeIndex);

                    // StopNode(nodeIndex) leaves at most nodeIndex entries, so the parent sits at
                    // nodeIndex - 1.
                    if (m_stack.Count > 0)
                    {
                        // Set parent node as running again (post-child state)
                        ref var data = ref m_stack.Data[nodeIndex - 1];
                        result = InvokeChildFinished(nodeIndex - 1, data.Node, node, result.Kind == AiResultKind.Success);
                        node = data.Node;
                        nodeIndex--;

                        // Continue processing result on the stack until we either get progress or end up on the last item in the stack
                    }
                    else
                    {
                        // The root finished, so the thread's status becomes the root's result and
                        // pending events are discarded.
                        m_status = result.Kind;
                        m_events.Clear();
                        return;
                    }

                    break;
                case AiResultKind.Progress:
                    Log("PROGRESS", result, node);
                    // Stop any active child nodes
                    StopNode(nodeIndex + 1);
                    return;
                case AiResultKind.Child:
                    Log("CHILD", result, result.ChildNode);
                    // The requested child is already running directly above, so it keeps running
                    // and is not restarted.
                    if (m_stack.Count > nodeIndex + 1 && m_stack.Data[nodeIndex + 1].Node == result.ChildNode)
                    {
                        return;
                    }
                    goto case AiResultKind.RestartChild;
                case AiResultKind.RestartChild:
                    Log("RESTART CHILD", result, result.ChildNode);
                    // If this node is already being executed, stop it and all child nodes so we can restart it all over again
                    nodeIndex++;
                    // Removes any current child and its descendants before the new child is pushed
                    // at the same index.
                    StopNode(nodeIndex);
                    node = result.ChildNode;
                    result = StartNode(result.ChildNode);

                    break;
                default:
                    throw new InvalidOperationException("Unknown result");
            }
        }

        // Reached only when MaxLoopCount iterations ran without a Progress or None result. The
        // whole stack is stopped and the thread fails.
        Debug.LogError($"Possible infinite loop in AiThread '{m_name}' detected, top node '{m_stack.Top.Node?.Name ?? string.Empty}'", m_context.TryCast<object, UnityEngine.Object>(out var obj) ? obj : null);
        StopNode(0);
        m_status = AiResultKind.Failure;
        m_events.Clear();
    }

    private AiResult StartNode(AiNode node)
    {
        Log("START", default, node);

        // The node is pushed before OnStart, so ProcessingNodeIndex is its own index and it can
        // call SpawnThread with it.
        m_stack.Push(node);

        try
        {
            m_currentNodeIndex = m_stack.Count - 1;
            return node.OnStart();
        }
        finally
        {
            m_currentNodeIndex = -1;
        }
    }

    private void StopNode(int nodeIndex)
    {
        // Go from top of the stack until we reached what we asked for
        while (m_stack.Count > nodeIndex)
        {
            var top = m_stack.Pop();
            // After the pop, Count equals the popped node's index, which is the index its threads
            // were spawned with.
            m_currentNodeIndex = m_stack.Count;
            try
            {
                Log("STOP", default, top.Node);
                top.Node.OnStop();

                if (top.OwnsThreads)
                {
                    // Reverse order because a stopped child may remove itself from m_children at
                    // once through OnThreadStopped.
                    for (var i = m_children.Count - 1; i >= 0; --i)
                    {
                        var childProcess = m_children[i];
                        if (childProcess.OwnerNodeIndex == m_currentNodeIndex)
                        {
                            childProcess.Stop();
                        }
                    }
                }
            }
            finally
            {
                m_currentNodeIndex = -1;
            }
        }
    }

    private AiResult InvokeChildFinished(int nodeIndex, AiNode node, AiNode child, bool childResult)
    {
        Log($"CHILD FINISHED ({childResult})", default, node);
        try
        {
            m_currentNodeIndex = nodeIndex;
            return node.OnChildFinished(child, childResult);
        }
        finally
        {
            m_currentNodeIndex = -1;
        }
    }

    private AiResult InvokeEvent(int nodeIndex, AiNode node, AiEventArgs args)
    {
        Log($"EVENT ({args.Kind})", default, node);

        m_currentNodeIndex = nodeIndex;
        try
        {
            return node.OnEvent(args);
        }
        finally
        {
            m_currentNodeIndex = -1;
        }
    }

    private AiResult InvokeTick(int nodeIndex, AiNode node)
    {
        m_currentNodeIndex = nodeIndex;
        try
        {
            var result = node.Tick();
            switch(result.Kind)
            {
                case AiResultKind.Success:
                    Log("SUCCESS", result, node);
                    break;

                case AiResultKind.Failure:
                    Log("FAILURE", result, node);
                    break;
            }

            return result;
        }
        finally
        {
            m_currentNodeIndex = -1;
        }
    }

    private static AiEventKind GetThreadEventKind(AiResultKind result)
    {
        switch (result)
        {
            case AiResultKind.Success:
                return AiEventKind.ThreadSuccess;
            case AiResultKind.Failure:
                return AiEventKind.ThreadFailure;
            // Any status other than Success or Failure is reported to the owner as a plain stop.
            case AiResultKind.None:
            default:
                return AiEventKind.ThreadStop;
        }
    }

    /// <summary>
    /// Calls and their argument expressions, including the interpolated strings, are compiled out
    /// unless DEVELOPMENT_BUILD is defined.
    /// </summary>
    [System.Diagnostics.Conditional("DEVELOPMENT_BUILD")]
    private void Log(string action, AiResult result, AiNode node)
    {
    }

}
