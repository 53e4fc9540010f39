// Stand-in for Steamworks.NET (Steamworks): the ids, handles, enums and constants that the game names, with Steam's own
// values and id layout.
using System;

namespace Steamworks
{
    public static class Constants
    {
        public const uint kNumUGCResultsPerPage = 50;
        public const int k_cbMaxSteamNetworkingSocketsMessageSizeSend = 512 * 1024;
    }

    public struct CSteamID
    {
        public ulong m_SteamID;

        public CSteamID(ulong ulSteamID) { m_SteamID = ulSteamID; }

        public CSteamID(AccountID_t unAccountID, EUniverse eUniverse, EAccountType eAccountType)
        {
            uint instance = eAccountType == EAccountType.k_EAccountTypeClan || eAccountType == EAccountType.k_EAccountTypeGameServer ? 0u : 1u;
            m_SteamID = unAccountID.m_AccountID | (ulong)instance << 32 | (ulong)((uint)eAccountType & 0xF) << 52 | (ulong)((uint)eUniverse & 0xFF) << 56;
        }

        public bool IsValid()
        {
            var type = (EAccountType)((m_SteamID >> 52) & 0xF);
            uint universe = (uint)(m_SteamID >> 56), account = (uint)m_SteamID, instance = (uint)(m_SteamID >> 32) & 0xFFFFF;
            if (type <= EAccountType.k_EAccountTypeInvalid || type > EAccountType.k_EAccountTypeAnonUser || universe == 0 || universe > 4)
                return false;
            if (type == EAccountType.k_EAccountTypeIndividual) return account != 0 && instance <= 4;
            if (type == EAccountType.k_EAccountTypeClan) return account != 0 && instance == 0;
            if (type == EAccountType.k_EAccountTypeGameServer) return account != 0;
            return true;
        }

        public override string ToString() => m_SteamID.ToString();
    }

    public struct AccountID_t
    {
        public uint m_AccountID;

        public AccountID_t(uint value) { m_AccountID = value; }
    }

    public struct AppId_t
    {
        public uint m_AppId;

        public AppId_t(uint value) { m_AppId = value; }
    }

    public struct CGameID
    {
        public ulong m_GameID;

        public AppId_t AppID() => new AppId_t((uint)(m_GameID & 0xFFFFFF));
    }

    public struct PublishedFileId_t : IEquatable<PublishedFileId_t>
    {
        public static readonly PublishedFileId_t Invalid = new PublishedFileId_t(0xFFFFFFFFFFFFFFFF);
        public ulong m_PublishedFileId;

        public PublishedFileId_t(ulong value) { m_PublishedFileId = value; }

        public bool Equals(PublishedFileId_t other) => m_PublishedFileId == other.m_PublishedFileId;
        public override bool Equals(object obj) => obj is PublishedFileId_t other && Equals(other);
        public override int GetHashCode() => m_PublishedFileId.GetHashCode();
        public override string ToString() => m_PublishedFileId.ToString();
        public static bool operator ==(PublishedFileId_t x, PublishedFileId_t y) => x.m_PublishedFileId == y.m_PublishedFileId;
        public static bool operator !=(PublishedFileId_t x, PublishedFileId_t y) => x.m_PublishedFileId != y.m_PublishedFileId;
        public static explicit operator ulong(PublishedFileId_t that) => that.m_PublishedFileId;
    }

    public struct SteamAPICall_t
    {
        public static readonly SteamAPICall_t Invalid = new SteamAPICall_t(0);
        public ulong m_SteamAPICall;

        public SteamAPICall_t(ulong value) { m_SteamAPICall = value; }
    }

    public struct UGCQueryHandle_t : IEquatable<UGCQueryHandle_t>
    {
        public static readonly UGCQueryHandle_t Invalid = new UGCQueryHandle_t(0xFFFFFFFFFFFFFFFF);
        public ulong m_UGCQueryHandle;

        public UGCQueryHandle_t(ulong value) { m_UGCQueryHandle = value; }

        public bool Equals(UGCQueryHandle_t other) => m_UGCQueryHandle == other.m_UGCQueryHandle;
        public override bool Equals(object obj) => obj is UGCQueryHandle_t other && Equals(other);
        public override int GetHashCode() => m_UGCQueryHandle.GetHashCode();
        public static bool operator ==(UGCQueryHandle_t x, UGCQueryHandle_t y) => x.m_UGCQueryHandle == y.m_UGCQueryHandle;
        public static bool operator !=(UGCQueryHandle_t x, UGCQueryHandle_t y) => x.m_UGCQueryHandle != y.m_UGCQueryHandle;
    }

    public struct UGCUpdateHandle_t : IEquatable<UGCUpdateHandle_t>
    {
        public static readonly UGCUpdateHandle_t Invalid = new UGCUpdateHandle_t(0xFFFFFFFFFFFFFFFF);
        public ulong m_UGCUpdateHandle;

        public UGCUpdateHandle_t(ulong value) { m_UGCUpdateHandle = value; }

        public bool Equals(UGCUpdateHandle_t other) => m_UGCUpdateHandle == other.m_UGCUpdateHandle;
        public override bool Equals(object obj) => obj is UGCUpdateHandle_t other && Equals(other);
        public override int GetHashCode() => m_UGCUpdateHandle.GetHashCode();
        public static bool operator ==(UGCUpdateHandle_t x, UGCUpdateHandle_t y) => x.m_UGCUpdateHandle == y.m_UGCUpdateHandle;
        public static bool operator !=(UGCUpdateHandle_t x, UGCUpdateHandle_t y) => x.m_UGCUpdateHandle != y.m_UGCUpdateHandle;
    }

    public struct UGCHandle_t : IEquatable<UGCHandle_t>
    {
        public ulong m_UGCHandle;

        public bool Equals(UGCHandle_t other) => m_UGCHandle == other.m_UGCHandle;
        public override bool Equals(object obj) => obj is UGCHandle_t other && Equals(other);
        public override int GetHashCode() => m_UGCHandle.GetHashCode();
        public static bool operator ==(UGCHandle_t x, UGCHandle_t y) => x.m_UGCHandle == y.m_UGCHandle;
        public static bool operator !=(UGCHandle_t x, UGCHandle_t y) => x.m_UGCHandle != y.m_UGCHandle;
    }

    public struct HSteamPipe : IEquatable<HSteamPipe>
    {
        public int m_HSteamPipe;

        public bool Equals(HSteamPipe other) => m_HSteamPipe == other.m_HSteamPipe;
        public override bool Equals(object obj) => obj is HSteamPipe other && Equals(other);
        public override int GetHashCode() => m_HSteamPipe;
        public static bool operator ==(HSteamPipe x, HSteamPipe y) => x.m_HSteamPipe == y.m_HSteamPipe;
        public static bool operator !=(HSteamPipe x, HSteamPipe y) => x.m_HSteamPipe != y.m_HSteamPipe;
    }

    public enum EResult
    {
        k_EResultOK = 1,
        k_EResultInvalidParam = 8,
        k_EResultFileNotFound = 9,
        k_EResultAccessDenied = 15,
        k_EResultInsufficientPrivilege = 24,
    }

    [Flags]
    public enum EItemState
    {
        k_EItemStateSubscribed = 1,
        k_EItemStateInstalled = 4,
        k_EItemStateNeedsUpdate = 8,
        k_EItemStateDownloading = 16,
        k_EItemStateDownloadPending = 32,
    }

    public enum EItemUpdateStatus { k_EItemUpdateStatusInvalid = 0 }

    public enum EAccountType
    {
        k_EAccountTypeInvalid = 0,
        k_EAccountTypeIndividual = 1,
        k_EAccountTypeMultiseat = 2,
        k_EAccountTypeGameServer = 3,
        k_EAccountTypeAnonGameServer = 4,
        k_EAccountTypePending = 5,
        k_EAccountTypeContentServer = 6,
        k_EAccountTypeClan = 7,
        k_EAccountTypeChat = 8,
        k_EAccountTypeAnonUser = 10,
    }

    /// <summary>
    /// Has no named members in this stub, unlike Steamworks.NET, which names the public, beta,
    /// internal and dev universes; a universe can still be given here only by casting a number.
    /// </summary>
    public enum EUniverse { }

    public enum ELobbyType { k_ELobbyTypePrivate = 0, k_ELobbyTypeFriendsOnly = 1, k_ELobbyTypePublic = 2 }

    public enum ELobbyComparison { k_ELobbyComparisonEqual = 0 }

    [Flags]
    public enum EFriendFlags { k_EFriendFlagImmediate = 0x04 }

    public enum ERemoteStoragePublishedFileVisibility
    {
        k_ERemoteStoragePublishedFileVisibilityPublic = 0,
        k_ERemoteStoragePublishedFileVisibilityPrivate = 2,
    }

    public enum EWorkshopFileType { k_EWorkshopFileTypeCommunity = 0 }

    public enum EUGCReadAction { k_EUGCRead_Close = 2 }

    public enum EServerMode { eServerModeAuthenticationAndSecure = 3 }

    public enum EActivateGameOverlayToWebPageMode { k_EActivateGameOverlayToWebPageMode_Default = 0 }

    public enum EGamepadTextInputMode { k_EGamepadTextInputModeNormal = 0, k_EGamepadTextInputModePassword = 1 }

    public enum EGamepadTextInputLineMode { k_EGamepadTextInputLineModeSingleLine = 0, k_EGamepadTextInputLineModeMultipleLines = 1 }

    public enum EFloatingGamepadTextInputMode
    {
        k_EFloatingGamepadTextInputModeModeSingleLine = 0,
        k_EFloatingGamepadTextInputModeModeMultipleLines = 1,
        k_EFloatingGamepadTextInputModeModeEmail = 2,
        k_EFloatingGamepadTextInputModeModeNumeric = 3,
    }
}
