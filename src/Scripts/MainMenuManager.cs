/*
 * While this menu is active in singleplayer with an island loaded, game time and audio stay frozen
 * every frame, and hiding it into an inactive state restores both.
 */
using UnityEngine;
using UnityEngine.Networking;

public class MainMenuManager : DorvoriaScreenManager<MainMenuManager>
{
	protected override void Update()
	{
		base.Update();

		if (IsActive && NetworkManager.IsSingleplayer && Island.Current != null)
		{
			if (Time.timeScale != 0.0f)
			{
				Time.timeScale = 0.0f;
			}

			if (!AudioListener.pause)
			{
				AudioListener.pause = true;
			}
		}
	}

	protected override void OnHide(UiScreen screen)
	{
		base.OnHide(screen);

		if (!IsActive)
		{
			Time.timeScale = 1.0f;
			AudioListener.pause = false;
		}
	}
}
