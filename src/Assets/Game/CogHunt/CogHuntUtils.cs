public static class CogHuntUtils
{
	/// <summary>Raises the cog threat level; a full threat starts a hunt and the threat drops back to zero.</summary>
	public static void IncreaseThreat(float amount)
	{
		var threat = CogThreatLevel.Instance;
		if (threat == null)
			return;

		threat.Level += amount;
		if (threat.Level >= 1f && CogHunt.Instance != null && CogHunt.Instance.TryStart())
			threat.Level = 0f;
	}
}
