/*
 * Measures navigation pathing by spawning agents under this object, snapshotting
 * NavMeshGlobalStats, and on each Update turning the difference from that snapshot into averages
 * shown as properties. A TimeOffset of Zero marks that no test is running; the test ends on toggle
 * or once 60 seconds pass.
 */
using System;
using UnityEngine;

public class NavMeshTester : MonoBehaviour
{
		private const double m_testDurationSeconds = 60;

		[NotNull]
		[SerializeField]
		[Tooltip("This is the object that will be spawned as each agent during testing")]
		private GameObject m_agentPrefab = default;

		[SerializeField]
		[Tooltip("How many agents to generate")]
		private int m_count = 10;

		[SerializeField]
		[Tooltip("How big the area of generation")]
		private float m_spread = 50;

		private NavMeshGlobalStats m_startStats;
		private TimeOffset m_testingStart = TimeOffset.Zero;

		[Display(27)]
		public bool TestingInProgress => m_testingStart != TimeOffset.Zero;

		[Display(30)]
		public float TestingTime => TestingInProgress ? (float)(TimeOffset.Now - m_testingStart).SecondsF : 0;

		[Button(ButtonFlags.EditorButton | ButtonFlags.PlayMode | ButtonFlags.DynamicText, null, null, 33)]
		public void ToggleTesting()
		{
				if (TestingInProgress)
				{
						StopTesting();
				}
				else
				{
						StartTesting();
				}
		}

		[Display(46)]
		public int AveragePathDurationMs { get; set; }
		[Display(49)]
		public float SuccessfulPathsPerSecond { get; set; }
		[Display(52)]
		public float PathFailureRate { get; set; }
		[Display(55)]
		public float AveragePathLength { get; set; }

		/// <summary>
		/// Create a bunch of dummy agents to measure pathing performance.
		/// </summary>
		public void StartTesting()
		{
				if (TestingInProgress)
						return;

				var random = new System.Random((int)TimeOffset.Now.StopwatchTicks);
				for (int i = 0; i < m_count; ++i)
				{
						// Generate random points
						var delta = new Vector3((float)random.NextDouble() * 2f - 1f, 0, (float)random.NextDouble() * 2f - 1f) * m_spread;
						// Try to put on the ground
						if (Physics.Raycast(transform.position + delta + Vector3.up * 100f, Vector3.down, out RaycastHit hit, 200f, Layers.MaskPhysicalObject))
						{
								Instantiate(m_agentPrefab, hit.point, Quaternion.identity, transform).SetActive(true);
						}
				}

				// Take stats at start to measure afterwards
				m_testingStart = TimeOffset.Now;
				m_startStats = NavMeshGlobalStats.Stats;
		}

		public void StopTesting()
		{
				if (TestingInProgress)
				{
						// Kill test subjects
						gameObject.transform.DestroyChildrenAuto();

						m_testingStart = TimeOffset.Zero;
				}
		}

		private void GenerateResults(NavMeshGlobalStats stats)
		{
				// Avoid division by zero
				float duration = Math.Max((TimeOffset.Now - m_testingStart).SecondsF, 0.01f);
				int totalPaths = stats.SuccessfulPaths + stats.UnsuccessfulPaths;
				if (totalPaths == 0)
						totalPaths = 1;

				AveragePathDurationMs = stats.TotalCalculationDurationMs / totalPaths;
				SuccessfulPathsPerSecond = stats.SuccessfulPaths / duration;
				PathFailureRate = (float)stats.UnsuccessfulPaths / totalPaths;
				AveragePathLength = (float)(stats.TotalPathLength / totalPaths);
		}

		// Is the time passed?
		// Stop!
		private void Update()
		{
				if (TestingInProgress)
				{
						// Results are recomputed every frame and keep their last values after the
						// test stops.
						NavMeshGlobalStats statsDifference = NavMeshGlobalStats.Stats - m_startStats;
						GenerateResults(statsDifference);

						if (TestingTime >= m_testDurationSeconds)
						{
								StopTesting();
						}
				}
		}
}
