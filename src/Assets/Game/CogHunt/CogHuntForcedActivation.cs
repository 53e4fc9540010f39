using UnityEngine;

/// <summary>Forces the cog hunt while enabled: it starts at once and doesn't run out (the HUD shows no timer).</summary>
public class CogHuntForcedActivation : MonoBehaviour
{
	public static CogHuntForcedActivation Instance { get; private set; }

	public bool IsForced => isActiveAndEnabled;

	private void OnEnable()
	{
		Instance = this;
	}

	private void OnDisable()
	{
		if (Instance == this)
			Instance = null;
	}
}
