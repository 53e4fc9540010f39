/*
 * Opens the Workshop legal agreement page or a specific item's page. It uses the Steam overlay
 * when Steam is initialized with the overlay enabled, and the system browser otherwise.
 */
using Steamworks;
using UnityEngine;

public class WorkshopAgreementScreenUi : MonoBehaviour
{
	private ulong m_workshopItemId;

	public ulong WorkshopItemId { get => m_workshopItemId; set => m_workshopItemId = value; }

	public void OpenAgreementPage ()
	{
		OpenPage("https://steamcommunity.com/sharedfiles/workshoplegalagreement");
	}

	public void OpenModPage ()
	{
		// An id of 0 means none was set, so the general agreement page is shown instead.
		if (WorkshopItemId == 0)
		{
			OpenAgreementPage();
		}
		else
		{
			OpenPage($"https://steamcommunity.com/sharedfiles/filedetails/?id={WorkshopItemId}");
		}
	}

	private static void OpenPage (string url)
	{
		if (!Steam.IsInitialized || !SteamUtils.IsOverlayEnabled())
		{
			Application.OpenURL(url);
		}
		else
		{
			SteamFriends.ActivateGameOverlayToWebPage(url);
		}
	}
}
