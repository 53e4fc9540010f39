using System;
using Rock.Attributes;
using UnityEngine.SceneManagement;

/// <summary>
/// The whole game loop. Game initialization and termination / restart.
/// </summary>
[ConsolePreload]
public static class ConsoleCore
{
	/// <summary>
	/// Loads scene with given name. Logs an error when the scene is not found.
	/// </summary>
	public static void LoadMap(string name)
	{
		if (!SceneManager.LoadScene(name, new LoadSceneParameters(LoadSceneMode.Single)).IsValid())
		{
			Console_old.Log("Map '" + name + "' not found", ConsoleLogType.Error);
		}
	}

	public static readonly ConPropertyString Map = new ConPropertyString("map", string.Empty, ConFlags.None, "Current map", () => SceneManager.GetActiveScene().name, LoadMap);
}
