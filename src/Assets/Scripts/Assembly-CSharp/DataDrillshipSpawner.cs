/*
 * Data component for drillship spawning: sleep time, spawned drillships, spawn values and
 * per-landing-site last-use times.
 */
using UnityEngine;

public class DataDrillshipSpawner : DataComponent
{
	public struct LastUse
	{
		public ObjectReference LandingSite;

		public float LastUseTime;
	}

	public float SleepTime;

	public bool HasSpawns;

	public ObjectReference[] Drillships;

	public float[] Spawns;

	public LastUse[] LastUseSites;
}
