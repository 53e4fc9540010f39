/*
 * Runs the developer-mode input handler once per frame while this component is active.
 */
using UnityEngine;

public class MainMenuDebugInput : MonoBehaviour
{
	private void Update()
	{
		DevModeInput.HandleInput();
	}
}
