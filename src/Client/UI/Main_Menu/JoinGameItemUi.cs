/*
 * Shows one server row in the join-game list. JoinGameUi passes the row its context and an Element
 * through Set, which fills every label, the mods tooltip, the ping display and the password icon.
 * Toggle selection and double clicks are sent back to the context as Select or Join calls. Joining
 * needs the server's version to match the running application, except in the editor. All rows
 * share one static StringBuilder for building tooltips.
 */
using System;
using System.Text;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class JoinGameItemUi : MonoBehaviour, ITemplateItem<JoinGameUi, JoinGameUi.Element>, IPointerClickHandler
{
	[SerializeField]
	private Toggle    m_itemToggle;

	[NotNull]
	[SerializeField]
	private TMP_Text  m_serverName;

	[NotNull]
	[SerializeField]
	private TMP_Text  m_difficulty;

	[NotNull]
	[SerializeField]
	private TMP_Text  m_progress;
	
	[NotNull]
	[SerializeField]
	private TMP_Text  m_players;
	
	[NotNull]
	[SerializeField]
	private TMP_Text  m_mods;
	
	[NotNull]
	[SerializeField]
	private TooltipText   m_modsTooltip;
	
	[NotNull]
	[SerializeField]
	private TMP_Text  m_ping;

	[NotNull]
	[SerializeField]
	private GameObject m_passwordProtected;

	[SerializeField]
	private bool m_doubleClickJoin;

	/// <summary>
	/// Shared by all rows; Set clears it before each tooltip is built.
	/// </summary>
	static private StringBuilder m_tmpTooltip = new StringBuilder(256);

	public JoinGameUi      Context { get; private set; }
	public JoinGameUi.Element Data    { get; private set; }

	private void OnDisable()
	{
		if (m_itemToggle != null)
		{
			// Turning the toggle off here stops a hidden row from staying selected when it is
			// shown again.
			m_itemToggle.isOn = false;
		}
	}
	
	public void OnPointerClick(PointerEventData eventData)
	{
		if (Context != null)
		{
			// A double click joins only when that option is set and the version check passes,
			// matching the toggle's interactable rule in Set.
			if(m_doubleClickJoin && eventData.clickCount == 2)
			{
				if(Data.Version == Application.version || Application.isEditor)
					Context.Join(this);
			}
		}
	}

	public void OnSelected(bool isSelected)
	{
		// Only selection is forwarded; deselection is ignored.
		if (Context != null & isSelected)
		{
			Context.Select(this);
		}
	}

	public void Set(JoinGameUi context, JoinGameUi.Element data)
	{
		Context             = context;
		Data                = data;
		var hasSteamData         = data.GameServerSteamId != 0;
		if (m_itemToggle != null)
		{
			m_itemToggle.interactable = data.Version == Application.version || Application.isEditor;
			// A row that cannot be joined is also forced off, so a stale selection cannot remain
			// on it.
			if(!m_itemToggle.interactable)
				m_itemToggle.isOn = false;
		}
		// A zero Steam server id marks a listed server that is not currently hosting a game.
		m_serverName.text = data.ServerName + (!hasSteamData ? " (not playing)" : string.Empty);
		m_difficulty.text = data.Profile != null ? data.Profile.Name.Text : "Custom";
		m_progress.SetTextFormat("{0} %", 0);
		m_players.SetTextFormat("{0}/{1}", data.PlayerCount, data.MaxPlayers);
		m_mods.SetTextFormat("{0}", data.Mods.OrEmpty().Length);
		// The builder is cleared before use, so lines from the previous row do not carry over.
		m_modsTooltip.SetText(CreateTooltip(data.Mods.OrEmpty(), data.ModTitles, m_tmpTooltip.Clear()));

		// A negative ping means none was measured. Dots are shown while ping data is older than 60
		// seconds; otherwise a dash is shown.
		if (data.Ping >= 0)
		{
			m_ping.SetTextFormat("{0} ms", data.Ping);
		}
		else if (!SteamNetworkingLayer.Utils.CheckPingDataUpToDate(60.0f))
		{
			// Pending...
			int state = (int)(Time.realtimeSinceStartupAsDouble * 2.0) % 3;
			// The dot count cycles every 1.5 seconds. For example, at 1.2 s, 2.4 truncates to 2,
			// giving "...".
			string text = ".";
			if (state == 1) text = "..";
			else if (state == 2) text = "...";
			m_ping.SetTextValue(text);
		}
		else
		{
			// Parsing failed.
			m_ping.SetTextValue("-");
		}

		m_passwordProtected.SetActive(!string.IsNullOrEmpty(data.PasswordHash));
	}

	static private StringBuilder CreateTooltip(ArrayReader<ModNetworkInfo> mods, string[] modTitles, StringBuilder result)
	{
		for (int i = 0; i < mods.Count; i++)
		{
			ModNetworkInfo info = mods[i];
			string title = modTitles.At(i);
			// A mod with a blank title is listed by its Id instead.
			if (string.IsNullOrWhiteSpace(title))
			{
				result.Concat(info.Id);
				result.AppendLine();
			}
			else
			{
				result.AppendLine(title);
			}
		}
		return result;
	}
}
