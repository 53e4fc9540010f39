using System.Linq;
using Rock.IO;
using Rock.Logging;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

public class ExitGameUi : MonoBehaviour
{
	/// <summary>
	/// The main pause menu
	/// </summary>
	[SerializeField, NotNull]
	private UiScreen m_currentScreen = null!;

	/// <summary>
	/// Are you sure you want to leave UI
	/// </summary>
	[SerializeField, NotNull]
	private UiScreen m_bedNotification = null!;

	/// <summary>
	/// Confirmation UI
	/// </summary>
	[SerializeField, NotNull]
	private UiScreen m_otherPlayersPlayingNotification = null!;

	public void ExitGame()
	{
		if (NetworkManager.IsMultiplayer)
		{
			// Check if someone is playing
			if (NetworkServer.active)
			{
				if (NetworkServer.connections.Any(s => s != null && s.isLocal == false))
				{
					// UI displayed asking for confirmation
					m_currentScreen.OpenScreen(m_otherPlayersPlayingNotification);
					return;
				}
			}
			
			// Check if player is in a bed
			if (!NetworkServer.active && Player.Local != null)
			{
				if (Player.Local.TryGetComponent(out BedSleeper sleeper) == false || sleeper.Bed == null)
				{
					m_currentScreen.OpenScreen(m_bedNotification);
					return;
				}
			}
		}

		SceneManager.LoadSceneAsync(GameConstants.EffectiveMenuScenePath);
		Time.timeScale = 1f;
	}
}
