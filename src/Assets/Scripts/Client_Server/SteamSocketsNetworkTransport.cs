/*
 * Registers a Steam sockets transport as the engine's current transport when the runtime loads,
 * and builds a SteamSocketsNetworkHost for each AddHost call. With the mode fixed to P2P, a
 * listening host opens only a P2P listen socket and leaves the IP listen socket at its default. If
 * that socket can't be created, AddHost returns null, and a non-listening host gets no listen
 * socket at all.
 */
using Steamworks;
using UnityEngine.Networking;

public class SteamSocketsNetworkTransport : INetworkTransport
{
    private SteamSocketsMode m_mode = SteamSocketsMode.P2P;

    [UnityEngine.RuntimeInitializeOnLoadMethod]
    private static void Init() => Transport.Current = new SteamSocketsNetworkTransport();

    public NetworkHost AddHost(int port, string ip, bool listen)
    {
        var utils = SteamNetworkingLayer.Utils;
        var sockets = SteamNetworkingLayer.Sockets;

        var listenSocketIP = default(HSteamListenSocket);

        var listenSocketP2P = default(HSteamListenSocket);
        if(listen && (m_mode & SteamSocketsMode.P2P) != 0)
        {
            listenSocketP2P = sockets.CreateListenSocketP2P(0);
            if(!listenSocketP2P.IsValid)
            {
                if(listenSocketIP.IsValid)
                {
                    sockets.CloseListenSocket(listenSocketIP);
                }
                return null;
            }
        }

        return new SteamSocketsNetworkHost(sockets, utils,
            SteamNetworkingLayer.IsGameServer,
            listenSocketIP, listenSocketP2P);
    }
}
