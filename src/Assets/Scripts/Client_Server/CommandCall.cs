/*
 * Wraps a handler as a command sent from client to server. Making one registers it in
 * NetworkCallSite under its hash, which is either given or built from the handler's type and
 * method names. CallCommand writes the behaviour's identity, its component index and the data,
 * then sends the message to the server. A server with no client of its own runs it at once
 * instead. The two- and three-argument forms pack their arguments into a tuple.
 */
using System;
using UnityEngine.Networking;

/// <summary>Command of a network behaviour: a client calls it, the handler runs on the same component on the server.</summary>
public class CommandCall<T> : NetworkCall<T, EmptyNetworkData, NetworkDefaultSerializer<EmptyNetworkData>> where T : NetworkBehaviour
{
    public CommandCall(Action<T, EmptyNetworkData> handler, bool requiresAuthority = true, int channel = 0, int cmdHash = 0)
        : base(true, handler, channel, false, cmdHash)
    {
        // Read only when a command arrives: when true, the server runs the handler only if the
        // behaviour's ValidateCommand accepts the sender.
        RequiresAuthority = requiresAuthority;
    }

    public void CallCommand(T behaviour) => CallCommand(behaviour, default(EmptyNetworkData));
}

public class CommandCall<T, TData> : NetworkCall<T, TData, NetworkDefaultSerializer<TData>> where T : NetworkBehaviour
{
    public CommandCall(Action<T, TData> handler, bool requiresAuthority = true, int channel = 0, int cmdHash = 0)
        : base(true, handler, channel, false, cmdHash)
    {
        RequiresAuthority = requiresAuthority;
    }

    /// <summary>
    /// Hides the protected base method so callers outside the class can send commands.
    /// </summary>
    public new void CallCommand(T behaviour, TData data) => base.CallCommand(behaviour, data);
}

public class CommandCall<T, T1, T2> : CommandCall<T, (T1, T2)> where T : NetworkBehaviour
{
    public CommandCall(Action<T, (T1, T2)> handler, bool requiresAuthority = true, int channel = 0, int cmdHash = 0)
        : base(handler, requiresAuthority, channel, cmdHash) { }

    public void CallCommand(T behaviour, T1 arg1, T2 arg2) => CallCommand(behaviour, (arg1, arg2));
}

public class CommandCall<T, T1, T2, T3> : CommandCall<T, (T1, T2, T3)> where T : NetworkBehaviour
{
    public CommandCall(Action<T, (T1, T2, T3)> handler, bool requiresAuthority = true, int channel = 0, int cmdHash = 0)
        : base(handler, requiresAuthority, channel, cmdHash) { }

    public void CallCommand(T behaviour, T1 arg1, T2 arg2, T3 arg3) => CallCommand(behaviour, (arg1, arg2, arg3));
}
