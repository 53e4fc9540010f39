// Stand-in for Steamworks.NET (Steamworks): the Steam interfaces the game calls. Steam is not running: no user is signed
// in, there are no friends, lobbies or subscribed workshop items, the overlay and gamepad keyboard are unavailable,
// every asynchronous call returns an invalid call handle (so its result never comes) and uploads are refused.
using System.Collections.Generic;

namespace Steamworks
{
    public static class GameServer
    {
        /// <summary>
        /// Always false here, whatever the arguments, so no game server ever starts; in
        /// Steamworks.NET it initializes the game server interfaces and returns true on success.
        /// </summary>
        public static bool Init(uint unIP, ushort usGamePort, ushort usQueryPort, EServerMode eServerMode, string pchVersionString) => false;
        public static void Shutdown() { }
        public static void RunCallbacks() { }
        public static HSteamPipe GetHSteamPipe() => default;
    }

    public static class SteamGameServer
    {
        public static void LogOnAnonymous() { }
        public static void LogOff() { }
        public static bool BLoggedOn() => false;
        public static CSteamID GetSteamID() => default;
    }

    public static class SteamUser
    {
        /// <summary>
        /// Returns the default (nil) ID here, while Steamworks.NET returns the ID of the signed-in
        /// user.
        /// </summary>
        public static CSteamID GetSteamID() => default;
    }

    public static class SteamUtils
    {
        public static bool IsOverlayEnabled() => false;
        public static bool ShowGamepadTextInput(EGamepadTextInputMode eInputMode, EGamepadTextInputLineMode eLineInputMode, string pchDescription, uint unCharMax, string pchExistingText) => false;
        public static bool GetEnteredGamepadTextInput(out string pchText, uint cchText)
        {
            pchText = null;
            return false;
        }
        public static bool ShowFloatingGamepadTextInput(EFloatingGamepadTextInputMode eKeyboardMode, int nTextFieldXPosition, int nTextFieldYPosition, int nTextFieldWidth, int nTextFieldHeight) => false;
        public static bool DismissFloatingGamepadTextInput() => false;
    }

    public static class SteamFriends
    {
        /// <summary>
        /// An empty name here, while Steamworks.NET returns the current user's persona name.
        /// </summary>
        public static string GetPersonaName() => string.Empty;
        public static string GetFriendPersonaName(CSteamID steamIDFriend) => string.Empty;
        public static int GetFriendCount(EFriendFlags iFriendFlags) => 0;
        public static CSteamID GetFriendByIndex(int iFriend, EFriendFlags iFriendFlags) => default;
        public static bool GetFriendGamePlayed(CSteamID steamIDFriend, out FriendGameInfo_t pFriendGameInfo)
        {
            pFriendGameInfo = default;
            return false;
        }
        public static int GetCoplayFriendCount() => 0;
        public static CSteamID GetCoplayFriend(int iCoplayFriend) => default;
        public static void RequestFriendRichPresence(CSteamID steamIDFriend) { }
        public static void SetPlayedWith(CSteamID steamIDUserPlayedWith) { }
        public static bool SetRichPresence(string pchKey, string pchValue) => false;
        public static string GetFriendRichPresence(CSteamID steamIDFriend, string pchKey) => string.Empty;
        public static void ActivateGameOverlayToUser(string pchDialog, CSteamID steamID) { }
        public static void ActivateGameOverlayToWebPage(string pchURL, EActivateGameOverlayToWebPageMode eMode = EActivateGameOverlayToWebPageMode.k_EActivateGameOverlayToWebPageMode_Default) { }
    }

    public static class SteamMatchmaking
    {
        /// <summary>
        /// An invalid handle here, so a CallResult set to it never fires; Steamworks.NET returns a
        /// handle whose result arrives through the callbacks.
        /// </summary>
        public static SteamAPICall_t CreateLobby(ELobbyType eLobbyType, int cMaxMembers) => SteamAPICall_t.Invalid;
        public static void LeaveLobby(CSteamID steamIDLobby) { }
        public static void AddRequestLobbyListStringFilter(string pchKeyToMatch, string pchValueToMatch, ELobbyComparison eComparisonType) { }
        public static SteamAPICall_t RequestLobbyList() => SteamAPICall_t.Invalid;
        public static CSteamID GetLobbyByIndex(int iLobby) => default;
        public static bool RequestLobbyData(CSteamID steamIDLobby) => false;
        public static string GetLobbyData(CSteamID steamIDLobby, string pchKey) => string.Empty;
        public static bool SetLobbyData(CSteamID steamIDLobby, string pchKey, string pchValue) => false;
        public static bool GetLobbyGameServer(CSteamID steamIDLobby, out uint punGameServerIP, out ushort punGameServerPort, out CSteamID psteamIDGameServer)
        {
            punGameServerIP = 0;
            punGameServerPort = 0;
            psteamIDGameServer = default;
            return false;
        }
        public static void SetLobbyGameServer(CSteamID steamIDLobby, uint unGameServerIP, ushort unGameServerPort, CSteamID steamIDGameServer) { }
        public static int GetLobbyMemberLimit(CSteamID steamIDLobby) => 0;
        public static bool SetLobbyMemberLimit(CSteamID steamIDLobby, int cMaxMembers) => false;
        public static CSteamID GetLobbyOwner(CSteamID steamIDLobby) => default;
        public static bool SetLobbyType(CSteamID steamIDLobby, ELobbyType eLobbyType) => false;
    }

    public static class SteamRemoteStorage
    {
        public static SteamAPICall_t UGCDownload(UGCHandle_t hContent, uint unPriority) => SteamAPICall_t.Invalid;
        public static int UGCRead(UGCHandle_t hContent, byte[] pvData, int cubDataToRead, uint cOffset, EUGCReadAction eAction) => 0;
    }

    public static class SteamUGC
    {
        /// <summary>
        /// Zero here, so no subscribed workshop item is ever listed, unlike Steamworks.NET, which
        /// counts the user's subscribed items.
        /// </summary>
        public static uint GetNumSubscribedItems() => 0;
        public static uint GetSubscribedItems(PublishedFileId_t[] pvecPublishedFileID, uint cMaxEntries) => 0;
        public static uint GetItemState(PublishedFileId_t nPublishedFileID) => 0;
        public static bool GetItemInstallInfo(PublishedFileId_t nPublishedFileID, out ulong punSizeOnDisk, out string pchFolder, uint cchFolderSize, out uint punTimeStamp)
        {
            punSizeOnDisk = 0;
            pchFolder = null;
            punTimeStamp = 0;
            return false;
        }
        public static bool GetItemDownloadInfo(PublishedFileId_t nPublishedFileID, out ulong punBytesDownloaded, out ulong punBytesTotal)
        {
            punBytesDownloaded = 0;
            punBytesTotal = 0;
            return false;
        }
        public static bool DownloadItem(PublishedFileId_t nPublishedFileID, bool bHighPriority) => false;
        public static SteamAPICall_t SubscribeItem(PublishedFileId_t nPublishedFileID) => SteamAPICall_t.Invalid;
        public static SteamAPICall_t UnsubscribeItem(PublishedFileId_t nPublishedFileID) => SteamAPICall_t.Invalid;
        public static SteamAPICall_t StartPlaytimeTracking(PublishedFileId_t[] pvecPublishedFileID, uint unNumPublishedFileIDs) => SteamAPICall_t.Invalid;
        public static SteamAPICall_t StopPlaytimeTracking(PublishedFileId_t[] pvecPublishedFileID, uint unNumPublishedFileIDs) => SteamAPICall_t.Invalid;

        public static UGCQueryHandle_t CreateQueryUGCDetailsRequest(PublishedFileId_t[] pvecPublishedFileID, uint unNumPublishedFileIDs) => UGCQueryHandle_t.Invalid;
        public static bool SetReturnChildren(UGCQueryHandle_t handle, bool bReturnChildren) => false;
        public static bool SetReturnMetadata(UGCQueryHandle_t handle, bool bReturnMetadata) => false;
        public static SteamAPICall_t SendQueryUGCRequest(UGCQueryHandle_t handle) => SteamAPICall_t.Invalid;
        public static bool GetQueryUGCResult(UGCQueryHandle_t handle, uint index, out SteamUGCDetails_t pDetails)
        {
            pDetails = default;
            return false;
        }
        public static bool GetQueryUGCChildren(UGCQueryHandle_t handle, uint index, PublishedFileId_t[] pvecPublishedFileID, uint cMaxEntries) => false;
        public static bool GetQueryUGCMetadata(UGCQueryHandle_t handle, uint index, out string pchMetadata, uint cchMetadatasize)
        {
            pchMetadata = null;
            return false;
        }
        public static bool ReleaseQueryUGCRequest(UGCQueryHandle_t handle) => false;

        public static SteamAPICall_t CreateItem(AppId_t nConsumerAppId, EWorkshopFileType eFileType) => SteamAPICall_t.Invalid;
        /// <summary>
        /// An invalid update handle here, and every Set call on it returns false; Steamworks.NET
        /// returns a handle for a new update of the item.
        /// </summary>
        public static UGCUpdateHandle_t StartItemUpdate(AppId_t nConsumerAppId, PublishedFileId_t nPublishedFileID) => UGCUpdateHandle_t.Invalid;
        public static bool SetItemTitle(UGCUpdateHandle_t handle, string pchTitle) => false;
        public static bool SetItemDescription(UGCUpdateHandle_t handle, string pchDescription) => false;
        public static bool SetItemMetadata(UGCUpdateHandle_t handle, string pchMetaData) => false;
        public static bool SetItemVisibility(UGCUpdateHandle_t handle, ERemoteStoragePublishedFileVisibility eVisibility) => false;
        public static bool SetItemTags(UGCUpdateHandle_t updateHandle, IList<string> pTags) => false;
        public static bool SetItemContent(UGCUpdateHandle_t handle, string pszContentFolder) => false;
        public static bool SetItemPreview(UGCUpdateHandle_t handle, string pszPreviewFile) => false;
        public static SteamAPICall_t SubmitItemUpdate(UGCUpdateHandle_t handle, string pchChangeNote) => SteamAPICall_t.Invalid;
        public static EItemUpdateStatus GetItemUpdateProgress(UGCUpdateHandle_t handle, out ulong punBytesProcessed, out ulong punBytesTotal)
        {
            punBytesProcessed = 0;
            punBytesTotal = 0;
            // Reports the invalid status with zero progress here; Steamworks.NET reports the
            // update's real phase and byte counts.
            return EItemUpdateStatus.k_EItemUpdateStatusInvalid;
        }
    }
}
