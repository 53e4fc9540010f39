/*
 * When the island switches into the configured state, destroys the game object of every train
 * trail listed in TrainTrail.Instances, going through a reusable scratch copy of that list.
 */
using System.Collections.Generic;

public class IslandTrailRemoval : IslandBehaviour
{
	private static List<TrainTrail> m_tmpTrails = new List<TrainTrail>(256);

	public IslandState State;

	public override void OnStateChanged(Island island)
	{
		if (State == island.State)
		{
			using (m_tmpTrails.Temporary())
			{
				m_tmpTrails.AddRange(TrainTrail.Instances);
				foreach (TrainTrail tmpTrail in m_tmpTrails)
				{
					UnityEngine.Object.Destroy(tmpTrail.gameObject);
				}
			}
		}
	}
}
