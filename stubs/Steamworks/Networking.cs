// Stand-in for Steamworks.NET (Steamworks): Steam networking sockets and utils as the game reaches them, through
// SteamNetworkingLayer (the client's or the game server's interfaces). Steam is not running: no socket or connection
// is ever opened (every handle is invalid), no message arrives, sends fail, and there is no ping data.
using System;

namespace Steamworks
{
    public static class SteamNetworkingLayer
    {
        public static bool IsGameServer => false;
        public static SteamNetworkingSocketsInstance Sockets { get; } = new SteamNetworkingSocketsInstance();
        public static SteamNetworkingUtilsInstance Utils { get; } = new SteamNetworkingUtilsInstance();
    }

    public struct HSteamListenSocket
    {
        public uint Handle { get; }
        public bool IsValid => Handle != 0;
    }

    public struct HSteamNetConnection
    {
        public uint Handle { get; }
        public bool IsValid => Handle != 0;
    }

    public struct HSteamNetPollGroup
    {
    }

    public struct SteamNetworkingIdentity
    {
        /// <summary>
        /// Only a 64-bit SteamID is kept here, and every identity made through this stub is a
        /// SteamID identity, unlike Steamworks.NET's struct, which also records the identity's type
        /// and can hold other kinds of identity.
        /// </summary>
        private ulong m_steamID64;

        public void SetSteamID64(ulong steamID) => m_steamID64 = steamID;

        public override string ToString() => m_steamID64 != 0 ? "steamid:" + m_steamID64 : "invalid";
    }

    public struct SteamNetworkingIPAddr { }

    public struct SteamNetworkPingLocation_t { }

    public enum ESteamNetworkingConnectionState
    {
        k_ESteamNetworkingConnectionState_Connecting = 1,
        k_ESteamNetworkingConnectionState_Connected = 3,
        k_ESteamNetworkingConnectionState_ClosedByPeer = 4,
        k_ESteamNetworkingConnectionState_ProblemDetectedLocally = 5,
    }

    public enum ESteamNetConnectionEnd { }

    [Flags]
    public enum ESteamNetworkingSendFlags { k_nSteamNetworkingSend_Unreliable = 0, k_nSteamNetworkingSend_Reliable = 8 }

    public unsafe struct SteamNetConnectionInfo_t
    {
        public struct EndDebugText { private fixed byte m_text[128]; }

        public SteamNetworkingIdentity m_identityRemote;
        public long m_nUserData;
        public HSteamListenSocket m_hListenSocket;
        public SteamNetworkingIPAddr m_addrRemote;
        public ESteamNetworkingConnectionState m_eState;
        public ESteamNetConnectionEnd m_eEndReason;
        public EndDebugText m_szEndDebug;
    }

    public struct SteamNetConnectionRealTimeStatus_t
    {
        public int m_nPing;
    }

    public struct SteamNetConnectionStatusChangedCallback_t
    {
        public HSteamNetConnection m_hConn;
        public SteamNetConnectionInfo_t m_info;
        public ESteamNetworkingConnectionState m_eOldState;
    }

    public struct SteamNetworkingMessage_t
    {
        public IntPtr m_pData;
        public int m_cbSize;
        public long m_nConnUserData;

        /// <summary>
        /// Does nothing here, unlike Steamworks.NET, whose Release hands the message back to Steam
        /// to be freed.
        /// </summary>
        public static void Release(IntPtr pointer) { }
    }

    public struct SteamNetworkingMessagePointer
    {
        public IntPtr Pointer;
    }

    public class SteamNetworkingSocketsInstance
    {
        public HSteamListenSocket CreateListenSocketP2P(int nLocalVirtualPort) => default;
        public bool CloseListenSocket(HSteamListenSocket hSocket) => false;
        public HSteamNetConnection ConnectP2P(ref SteamNetworkingIdentity identityRemote, int nRemoteVirtualPort) => default;
        public HSteamNetConnection ConnectByIPAddress(ref SteamNetworkingIPAddr address) => default;
        public EResult AcceptConnection(HSteamNetConnection hConn) => EResult.k_EResultInvalidParam;
        public bool CloseConnection(HSteamNetConnection hPeer, int nReason, string pszDebug, bool bEnableLinger) => false;
        public bool SetConnectionUserData(HSteamNetConnection hPeer, long nUserData) => false;
        public bool GetConnectionInfo(HSteamNetConnection hConn, ref SteamNetConnectionInfo_t pInfo) => false;
        public EResult GetQuickConnectionStatus(HSteamNetConnection hConn, ref SteamNetConnectionRealTimeStatus_t pStats) => EResult.k_EResultInvalidParam;
        public EResult FlushMessagesOnConnection(HSteamNetConnection hConn) => EResult.k_EResultInvalidParam;
        public EResult SendMessageToConnection(HSteamNetConnection hConn, IntPtr pData, uint cbData, ESteamNetworkingSendFlags nSendFlags, out long pOutMessageNumber)
        {
            pOutMessageNumber = 0;
            return EResult.k_EResultInvalidParam;
        }
        public HSteamNetPollGroup CreatePollGroup() => default;
        public bool DestroyPollGroup(HSteamNetPollGroup hPollGroup) => false;
        public bool SetConnectionPollGroup(HSteamNetConnection hConn, HSteamNetPollGroup hPollGroup) => false;
        public int ReceiveMessagesOnPollGroup(HSteamNetPollGroup hPollGroup, Span<SteamNetworkingMessagePointer> ppOutMessages) => 0;
    }

    public class SteamNetworkingUtilsInstance
    {
        public string IdentityToString(ref SteamNetworkingIdentity identity) => identity.ToString();
        public bool IPAddressParseAny(string pszStr, ushort port, ref SteamNetworkingIPAddr addr) => false;
        public float GetLocalPingLocation(ref SteamNetworkPingLocation_t result) => -1f;
        public string ConvertPingLocationToString(ref SteamNetworkPingLocation_t location) => string.Empty;
        public bool ParsePingLocationString(string pszString, ref SteamNetworkPingLocation_t result) => false;
        public int EstimatePingTimeFromLocalHost(ref SteamNetworkPingLocation_t remoteLocation) => -1;
        public bool CheckPingDataUpToDate(float flMaxAgeSeconds) => false;
    }
}
