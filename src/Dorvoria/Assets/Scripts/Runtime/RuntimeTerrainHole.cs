using UnityEngine;

/// <summary>
/// <para>
/// Remembers terrain under this object that is updated each time props are dropped.
/// This way, after this platform is destroyed, terrain gets restored.
/// </para>
/// </summary>
public class RuntimeTerrainHole : TerrainHole
{
	private TerrainCollider m_terrain;
	private Vector2I m_min;
	private Vector2I m_max;

	private void OnEnable()
	{
		CutHole();
	}

	private void OnDisable()
	{
		RestoreHole();
	}
	
	public void UpdateHole()
	{
		if (this.isActiveAndEnabled) 
		{
			RestoreHole();
			CutHole();
		}
	}

	[Button(ButtonFlags.EditMode | ButtonFlags.PlayMode, "Test Cut")]
	private void CutHole()
	{
		if (TryGetTerrain(out m_terrain)) {
			CutOut(m_terrain, out m_min, out m_max);
		}
	}

	[Button(ButtonFlags.EditMode | ButtonFlags.PlayMode, "Test Restore")]
	private void RestoreHole()
	{
		if (m_terrain != null) {
			Fill(m_terrain, m_min, m_max);
			m_terrain = null;
		}
	}
}
