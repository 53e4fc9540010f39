// Stand-in for Steamworks.NET (Steamworks): Callback<T> and CallResult<T> with the callback structs the game reads. Steam
// is not running, so nothing is ever dispatched: a callback stays registered until disposed, a call result stays set
// to the call handle it was given (an invalid one, as every Steam call here returns).
using System;

namespace Steamworks
{
    public sealed class Callback<T> : IDisposable
    {
        public delegate void DispatchDelegate(T param);

        private DispatchDelegate m_Func;

        /// <summary>
        /// The delegate is only kept, never called, and bGameServer is ignored; in Steamworks.NET
        /// the constructor registers the callback so that RunCallbacks dispatches it.
        /// </summary>
        public Callback(DispatchDelegate func, bool bGameServer = false) { m_Func = func; }

        public static Callback<T> Create(DispatchDelegate func) => new Callback<T>(func);

        public static Callback<T> CreateGameServer(DispatchDelegate func) => new Callback<T>(func, true);

        public void Dispose() => m_Func = null;
    }

    public sealed class CallResult<T> : IDisposable
    {
        public delegate void APIDispatchDelegate(T param, bool bIOFailure);

        private APIDispatchDelegate m_Func;
        private SteamAPICall_t m_hAPICall = SteamAPICall_t.Invalid;

        public CallResult(APIDispatchDelegate func) { m_Func = func; }

        public static CallResult<T> Create(APIDispatchDelegate func) => new CallResult<T>(func);

        /// <summary>
        /// Only stores the handle; Steamworks.NET also registers the call result so that its
        /// delegate runs when the call completes.
        /// </summary>
        public void Set(SteamAPICall_t hAPICall) => m_hAPICall = hAPICall;

        public bool IsActive() => m_hAPICall.m_SteamAPICall != SteamAPICall_t.Invalid.m_SteamAPICall;

        public void Cancel() => m_hAPICall = SteamAPICall_t.Invalid;

        public void Dispose()
        {
            Cancel();
            m_Func = null;
        }
    }

    public struct SteamUGCQueryCompleted_t
    {
        public UGCQueryHandle_t m_handle;
        public EResult m_eResult;
        public uint m_unNumResultsReturned;
    }

    public struct SteamUGCDetails_t
    {
        public PublishedFileId_t m_nPublishedFileId;
        public string m_rgchTitle;
        public string m_rgchDescription;
        public string m_rgchTags;
        public ERemoteStoragePublishedFileVisibility m_eVisibility;
        public uint m_rtimeUpdated;
        public ulong m_ulSteamIDOwner;
        public UGCHandle_t m_hPreviewFile;
        public int m_nPreviewFileSize;
        public uint m_unNumChildren;
    }

    public struct DownloadItemResult_t
    {
        public AppId_t m_unAppID;
        public PublishedFileId_t m_nPublishedFileId;
        public EResult m_eResult;
    }

    public struct ItemInstalled_t
    {
        public AppId_t m_unAppID;
    }

    public struct CreateItemResult_t
    {
        public EResult m_eResult;
        public PublishedFileId_t m_nPublishedFileId;
    }

    public struct SubmitItemUpdateResult_t
    {
        public EResult m_eResult;
        public bool m_bUserNeedsToAcceptWorkshopLegalAgreement;
        public PublishedFileId_t m_nPublishedFileId;
    }

    public struct RemoteStorageDownloadUGCResult_t
    {
        public UGCHandle_t m_hFile;
        public int m_nSizeInBytes;
    }

    public struct GameOverlayActivated_t
    {
        public byte m_bActive;
    }

    public struct GamepadTextInputDismissed_t
    {
        public bool m_bSubmitted;
        public uint m_unSubmittedText;
    }

    public struct LobbyCreated_t
    {
        public EResult m_eResult;
        public ulong m_ulSteamIDLobby;
    }

    public struct LobbyMatchList_t
    {
        public uint m_nLobbiesMatching;
    }

    public struct LobbyDataUpdate_t
    {
        public ulong m_ulSteamIDLobby;
        public byte m_bSuccess;
    }

    public struct FriendRichPresenceUpdate_t
    {
        public CSteamID m_steamIDFriend;
    }

    public struct FriendGameInfo_t
    {
        public CGameID m_gameID;
        public CSteamID m_steamIDLobby;
    }

    public struct SteamServersConnected_t { }

    public struct SteamServersDisconnected_t { }

    public struct SteamServerConnectFailure_t { }
}
