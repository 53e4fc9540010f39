using System;
using UnityEngine.Networking;

/// <summary>Raises on the clients the events of <typeparamref name="TEvent"/> that the object's <see cref="GameObjectEvents"/> raise on the server.</summary>
public class NetworkEventForward<TEvent, TSerializer> : NetworkBehaviour where TSerializer : NetworkSerializer<TEvent>, new()
{
    private static readonly ForwardCall m_rpcEvent = new ForwardCall((comp, data) => comp.m_event.TryRaise(data));

    private EventInstance<TEvent> m_event;

    protected virtual void Awake()
    {
        // The call site must stand before the server's first event comes (it is not made with the component).
        GC.KeepAlive(m_rpcEvent);
        var events = GetComponentInParent<GameObjectEvents>();
        if (events == null)
            return;
        m_event = events.GetEvent<TEvent>();
        m_event.Subscribe(OnEvent);
    }

    private void OnEvent(TEvent args)
    {
        if (isServer)
            m_rpcEvent.Send(this, args);
    }

    // Remote only: the server has raised the event, the host's own client shares it.
    private sealed class ForwardCall : NetworkCall<NetworkEventForward<TEvent, TSerializer>, TEvent, TSerializer>
    {
        public ForwardCall(Action<NetworkEventForward<TEvent, TSerializer>, TEvent> handler) : base(false, handler, remoteOnly: true) { }

        public void Send(NetworkEventForward<TEvent, TSerializer> behaviour, TEvent data) => CallRpc(behaviour, data);
    }
}
