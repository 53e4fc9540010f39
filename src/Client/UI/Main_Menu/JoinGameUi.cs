/*
 * Fills a join-game list from Steam in one of three modes: public lobbies whose version matches
 * this build, friends currently in the app, or recent co-play players. Each mode's loader replaces
 * m_games, and public lobby results arrive later in OnMatchList. Lobby data and rich presence
 * callbacks then find the matching entry and patch it in place. Workshop ids collected from
 * lobbies feed a query whose titles are cached and copied into each entry. Each frame Update
 * re-estimates pings and syncs the UI items with m_games.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Steamworks;
using TMPro;
using UnityEngine;

public class JoinGameUi : MonoBehaviour 
{
	/// <summary>
	/// One list row; as a struct it is edited by copying it out of m_games, changing it, and
	/// storing it back.
	/// </summary>
	public struct Element
	{
		public ulong 				FriendId;
		public ulong 				LobbyId;
		public string 				ServerName;
		public string               OwnerName;
		public string               SceneName;
		public ulong				GameServerSteamId;
		public GameSettingsProfile	Profile;
		public bool 				Tutorial;
		public float 				EruptionFreqency;
		public string				PasswordHash;
		public int 					PlayerCount;
		public int 					MaxPlayers;
		public int 					BasePing;
		public int 					Ping;
		public string               Version;
		public SteamNetworkPingLocation_t PingLocation;
		public ModNetworkInfo[]     Mods;
		public string[]             ModTitles;
		/// <summary>
		/// Gives non-null empty arrays so AddModIds and UpdateModTitles can loop over Mods of
		/// entries that never received lobby data.
		/// </summary>
		static public readonly Element Empty = new Element
		{
			Mods = EmptyArray<ModNetworkInfo>.Value,
			ModTitles = EmptyArray<string>.Value,
		};
	}

	private List<Element>                       m_games = new List<Element>(128);
	/// <summary>
	/// Deduplicated workshop ids across all listed lobbies; it is cleared only when a new public
	/// match list arrives.
	/// </summary>
	private HashSet<PublishedFileId_t>          m_modIds = new HashSet<PublishedFileId_t>();
	/// <summary>
	/// Not cleared when the list reloads, so titles fetched earlier still fill lobbies found later.
	/// </summary>
	private Dictionary<PublishedFileId_t, string> m_titleCache = new Dictionary<PublishedFileId_t, string>(128);

	[NotNull]
	[SerializeField]
	private GameObject	                        m_itemContainer;

	[NotNull]
	[SerializeField]
	private JoinGameItemUi                      m_itemTemplate;

	[NotNull]
	[SerializeField]
	private GameObject                          m_friendsOfflineNotify;

	/// <summary>
	/// Set by Refresh and cleared by every loader or the match list result; only public mode stays
	/// loading until Steam answers.
	/// </summary>
	private bool								m_isLoading;
	private int                                 m_pendingCount;

	private CallResult<LobbyMatchList_t> 	    m_matchListResult;
	private Callback<LobbyDataUpdate_t>	        m_dataUpdateResult;
	private Callback<FriendRichPresenceUpdate_t>m_richPresenceUpdateCallback;

	private JoinGameItemUi						m_selection;

	private Action                              m_loadFunc;
	private WorkshopItemQuery                   m_query;

	public JoinGameItemUi Selection { get { return m_selection; } }

	/// <summary>
	/// Callbacks are registered for the client API (false), and the list starts in public mode.
	/// </summary>
	void Awake()
	{
		m_loadFunc                   = LoadPublicLobbies;
		m_matchListResult            = new CallResult<LobbyMatchList_t>(OnMatchList);
		m_dataUpdateResult           = new Callback<LobbyDataUpdate_t>(OnLobbyDataUpdate, false);
		m_richPresenceUpdateCallback = new Callback<FriendRichPresenceUpdate_t>(OnRichPresenceUpdated, false);
	}

	void OnDestroy()
	{
		m_matchListResult.Dispose();
		m_dataUpdateResult.Dispose();
		m_richPresenceUpdateCallback.Dispose();
	}
	
	/// <summary>
	/// A fresh query is built on each enable because OnDisable disposes the previous one.
	/// </summary>
	void OnEnable()
	{
		m_query = new WorkshopItemQuery(null, OnQueryFinished);
		Refresh();
	}

	void OnDisable()
	{
		// Clearing this keeps an abandoned public request from blocking the next Refresh.
		m_isLoading = false;
		m_selection = null;
		m_query.Dispose();
	}

	void Update()
	{
		// Counts entries whose Version is still empty, i.e. rows still waiting for lobby data.
		m_pendingCount = m_games.Count(s => string.IsNullOrEmpty(s.Version));

		UpdatePing();

		TemplateCollection.Ensure(m_itemContainer, m_itemTemplate, this, m_games.GetEnumerator());
	}

	public void SetModePublic(bool set)
	{
		if(set)
		{
			m_friendsOfflineNotify.SetActive(false);
			m_loadFunc = LoadPublicLobbies;
			Refresh();
		}
	}

	public void SetModeHistory(bool set)
	{
		if(set)
		{
			m_friendsOfflineNotify.SetActive(false);
			m_loadFunc = LoadHistory;
			Refresh();
		}
	}

	/// <summary>
	/// Unlike the other modes this leaves the offline notice to LoadFriends, which sets it from the
	/// friend count.
	/// </summary>
	public void SetModeFriends(bool set)
	{
		if(set)
		{
			m_loadFunc = LoadFriends;
			Refresh();
		}
	}

	public void OnSearchText(string text)
	{

	}

	public void OnSearchTextEnd(string text)
	{

	}

	private void LoadFriends()
	{
		m_games.Clear();
		m_isLoading = false;
		int friendCount = SteamFriends.GetFriendCount(EFriendFlags.k_EFriendFlagImmediate);
		m_friendsOfflineNotify.SetActive(friendCount < 0);
		for(int i = 0; i < friendCount; ++i)
		{
			var friendId = SteamFriends.GetFriendByIndex(i, EFriendFlags.k_EFriendFlagImmediate);
			// Only friends whose current game's app id equals this constant are listed.
			if(SteamFriends.GetFriendGamePlayed(friendId, out var gameInfo) && gameInfo.m_gameID.AppID().m_AppId == 951440u)
			{
				ulong lobbyId;
				// A server id from rich presence takes precedence over the lobby in the
				// played-game info.
				if(SteamRichPresence.TryGetServer(friendId, out ulong server))
				{
					lobbyId = server;
				}
				else
				{
					lobbyId = gameInfo.m_steamIDLobby.m_SteamID;
				}

				// With a lobby, the row gets a placeholder version and a data request that
				// OnLobbyDataUpdate later fills. Without one it shows only the friend's name, and
				// Join ignores it because both ids stay zero.
				if(lobbyId != 0)
				{
					SteamMatchmaking.RequestLobbyData(new CSteamID(lobbyId));
					var item = Element.Empty;
					item.FriendId     = friendId.m_SteamID;
					item.LobbyId      = lobbyId;
					item.ServerName   = SteamFriends.GetFriendPersonaName(friendId);
					item.Version      = Application.version;
					m_games.Add(item);
				}
				else
				{
					var item = Element.Empty;
					item.FriendId   = friendId.m_SteamID;
					item.ServerName = SteamFriends.GetFriendPersonaName(friendId);
					m_games.Add(item);
				}
			}
		}
	}

	private void LoadHistory()
	{
		m_games.Clear();
		m_isLoading = false;
		// At most 35 recent co-play players are listed.
		int coplayFriendCount = Math.Min(35, SteamFriends.GetCoplayFriendCount());
		for(int i = 0; i < coplayFriendCount; ++i)
		{
			var friendId = SteamFriends.GetCoplayFriend(i);
			var item = Element.Empty;
			item.FriendId     = friendId.m_SteamID;
			item.ServerName   = SteamFriends.GetFriendPersonaName(friendId);
			m_games.Add(item);
			
			// If rich presence is not yet known, Steam is asked for it and OnRichPresenceUpdated
			// retries this lookup.
			if (!TryLoadRichPresenceData(friendId))
			{
				SteamFriends.RequestFriendRichPresence(friendId);
			}
		}
	}

	/// <summary>
	/// Returns true whenever rich presence names a server, even if the friend has no row. It
	/// requests lobby data so that OnLobbyDataUpdate completes the row.
	/// </summary>
	private bool TryLoadRichPresenceData(CSteamID friendId)
	{
		if (SteamRichPresence.TryGetServer(friendId, out ulong serverId))
		{
			int index = m_games.FindIndex(s => s.FriendId == friendId.m_SteamID);
			if (index >= 0)
			{
				SteamMatchmaking.RequestLobbyData(new CSteamID(serverId));
				var        item  = m_games[index];
				item.LobbyId     = serverId;
				item.Version     = Application.version;
				m_games[index] = item;
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Failed queries are ignored. Otherwise titles are cached first and then copied into every
	/// row, so rows loaded before the query finished also get names.
	/// </summary>
	private void OnQueryFinished(int firstItemIndex, SteamUGCQueryCompleted_t queryResult, bool ioFailure)
	{
		if (queryResult.m_eResult == EResult.k_EResultOK && !ioFailure)
		{
			for (uint i = 0; i < queryResult.m_unNumResultsReturned; ++i)
			{
				if (SteamUGC.GetQueryUGCResult(queryResult.m_handle, i, out SteamUGCDetails_t details))
				{
					m_titleCache[details.m_nPublishedFileId] = details.m_rgchTitle;
				}
			}

			for (int i = 0; i < m_games.Count; ++i)
			{
				var item = m_games[i];
				UpdateModTitles(ref item);
				m_games[i] = item;
			}
		}
	}

	private void OnRichPresenceUpdated(FriendRichPresenceUpdate_t param)
	{
		TryLoadRichPresenceData(param.m_steamIDFriend);
	}

	public void Select(JoinGameItemUi item)
	{
		m_selection = item;
	}

	/// <summary>
	/// A public request already in flight is not restarted, but switching to friends or history
	/// always reloads. Those loaders run synchronously and clear m_isLoading again.
	/// </summary>
	public void Refresh()
	{
		if (!m_isLoading || m_loadFunc != LoadPublicLobbies)
		{
			m_matchListResult.Cancel();
			m_isLoading = true;
			m_loadFunc();
		}
	}

	private void LoadPublicLobbies()
	{
		if (Steam.IsInitialized)
		{
			// The filter applies to the next RequestLobbyList call, so only lobbies whose
			// "Version" equals this build's are returned.
			SteamMatchmaking.AddRequestLobbyListStringFilter("Version", Application.version, ELobbyComparison.k_ELobbyComparisonEqual);
			m_matchListResult.Set(SteamMatchmaking.RequestLobbyList());
		}
	}

	/// <summary>
	/// A lobby id is preferred; the server path runs only for rows with a game server but no lobby.
	/// </summary>
	public void Join(JoinGameItemUi item)
	{
		if(item == null)
			return;
		if(item.Data.LobbyId != 0)
		{
			SteamLobbyJoin.JoinLobby(new CSteamID(item.Data.LobbyId), true);
		}
		else if(item.Data.GameServerSteamId != 0)
		{
			StartMultiplayer.JoinGameAskPassword(item.Data.LobbyId, item.Data.GameServerSteamId, item.Data.SceneName, item.Data.PasswordHash, item.Data.Mods, true);
		}
	}

	public void JoinSelected()
	{
		if(m_selection != null)
			Join(m_selection);
	}

	/// <summary>
	/// Rebuilds the public list from scratch. Rows still missing a version get a data request, and
	/// the title query restarts with every collected mod id.
	/// </summary>
	private void OnMatchList(LobbyMatchList_t param, bool bIOFailure)
	{
		m_games.Clear();
		m_modIds.Clear();
		m_isLoading = false;
		for(int i = 0; i < param.m_nLobbiesMatching; ++i)
		{
			var lobbyId = SteamMatchmaking.GetLobbyByIndex(i);
			var item    = Element.Empty;
			
			if(TryLoadLobbyData(lobbyId, ref item))
			{
				AddModIds(item.Mods);
				m_games.Add(item);
				if (string.IsNullOrEmpty(item.Version))
				{
					SteamMatchmaking.RequestLobbyData(lobbyId);
				}
			}
		}
		
		m_query.Restart(m_modIds.ToArray());
	}

	private void AddModIds(ModNetworkInfo[] mods)
	{
		foreach (var mod in mods)
		{
			if (mod.Id != 0)
			{
				m_modIds.Add(new PublishedFileId_t(mod.Id));
			}
		}
	}

	/// <summary>
	/// Succeeds only when the lobby has a game server set. Missing or bad values fall back to
	/// defaults: eruption frequency 1.0, base ping 0, and a player count of at least 1 ("0" or
	/// absent gives 1). Ping is only set when the ping location string parses.
	/// </summary>
	private bool TryLoadLobbyData(CSteamID lobbyId, ref Element item)
	{
		SteamNetworkPingLocation_t pingLocation = default;
		if(SteamMatchmaking.GetLobbyGameServer(lobbyId, out uint serverIp, out ushort serverPort, out CSteamID gameServerSteamId))
		{
			var profileGuid = GUID.Parse(SteamMatchmaking.GetLobbyData(lobbyId, "Profile"));
			string pingLocationString = SteamMatchmaking.GetLobbyData(lobbyId, "PingLocation");

			item.LobbyId 			= lobbyId.m_SteamID;
			item.GameServerSteamId 	= gameServerSteamId.m_SteamID;
			item.MaxPlayers 		= SteamMatchmaking.GetLobbyMemberLimit(lobbyId);
			item.OwnerName 			= SteamFriends.GetFriendPersonaName(SteamMatchmaking.GetLobbyOwner(lobbyId));
			item.Profile 			= Array.Find(GlobalConfig<GameProfilesConfig>.Value.Profiles, s => s.AssetId == profileGuid);
			item.Tutorial 			= SteamMatchmaking.GetLobbyData(lobbyId, "Tutorial") == "1";
			item.EruptionFreqency 	= float.TryParse(SteamMatchmaking.GetLobbyData(lobbyId, "EruptionFreq"), out float f) ? f : 1.0f;
			item.BasePing 			= int.TryParse(SteamMatchmaking.GetLobbyData(lobbyId, "BasePing"), out int basePing) ? basePing : 0;
			if(SteamNetworkingLayer.Utils.ParsePingLocationString(pingLocationString, ref pingLocation))
			{
				item.PingLocation = pingLocation;
				item.Ping = item.BasePing + SteamNetworkingLayer.Utils.EstimatePingTimeFromLocalHost(ref pingLocation);
			}
			item.PasswordHash 		= SteamMatchmaking.GetLobbyData(lobbyId, "Password");
			item.PlayerCount 		= int.TryParse(SteamMatchmaking.GetLobbyData(lobbyId, "PlayerCount"), out int c) && c > 0 ? c : 1;
			item.ServerName 		= SteamMatchmaking.GetLobbyData(lobbyId, "Name");
			item.SceneName			= SteamMatchmaking.GetLobbyData(lobbyId, "SceneName");
			item.Version			= SteamMatchmaking.GetLobbyData(lobbyId, "Version");

			item.Mods      			= ModNetworkInfo.Deserialize(SteamMatchmaking.GetLobbyData(lobbyId, "Mods")).ToArray();
			// Kept the same length as Mods, with null where no cached title exists yet.
			item.ModTitles			= new string[item.Mods.Length];
			UpdateModTitles(ref item);

			// An empty password string becomes null, so null alone means no password.
			if (item.PasswordHash == string.Empty)
				item.PasswordHash = null;
			return true;
		}
		return false;
	}

	private void UpdateModTitles(ref Element item)
	{
		for (int i = 0; i < item.Mods.Length; i++)
		{
			var mod = item.Mods[i];
			if (mod.Id != 0 && m_titleCache.TryGetValue(new PublishedFileId_t(mod.Id), out var title))
			{
				item.ModTitles[i] = title;
			}
		}
	}

	/// <summary>
	/// Runs every frame so estimates follow changes in local network measurements; each row is
	/// copied, updated, and stored back.
	/// </summary>
	private void UpdatePing()
	{
		// Update ping
		for (int i = 0, e = m_games.Count; i < e; ++i)
		{
			var item = m_games[i];
			item.Ping = item.BasePing + SteamNetworkingLayer.Utils.EstimatePingTimeFromLocalHost(ref item.PingLocation);
			m_games[i] = item;
		}
	}

	/// <summary>
	/// Only successful updates for a listed lobby are applied. The whole row is reloaded from lobby
	/// data, and the title query restarts only if new mod ids appeared, e.g. the set growing from 3
	/// to 4.
	/// </summary>
	private void OnLobbyDataUpdate(LobbyDataUpdate_t param)
	{
		if (param.m_bSuccess > 0)
		{
			int index = m_games.FindIndex(s => s.LobbyId == param.m_ulSteamIDLobby);
			if (index >= 0)
			{
				var item = m_games[index];
				if (TryLoadLobbyData(new CSteamID(item.LobbyId), ref item))
				{
					int modCount = m_modIds.Count;
					AddModIds(item.Mods);
					m_games[index] = item;

					if (m_modIds.Count > modCount)
					{
						m_query.Restart(m_modIds.ToArray());
					}
				}
			}
		}
	}
}
