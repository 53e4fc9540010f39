/*
 * Exposes read-only snapshots of the sibling NavMeshAgent's state for inspection in play mode.
 * Each property falls back to a neutral value (zero, false, an empty string or PathComplete) when
 * the agent is missing or disabled. Queries that need the agent placed on the mesh also require
 * isOnNavMesh. Awake caches the agent, and the ResetAgent button re-places it at its transform and
 * re-requests its previous destination.
 */
using UnityEngine;
using UnityEngine.AI;

[RequireComponent(typeof(NavMeshAgent))]
public class NavMeshAgentDebug : MonoBehaviour
{
	private NavMeshAgent m_agent;

	private bool IsDebugActive => this.m_agent != null && this.m_agent.enabled;

	/// <summary>
	/// Stricter than IsDebugActive: it is used by queries such as remainingDistance and path
	/// sampling, which need the agent placed on the mesh.
	/// </summary>
	private bool IsOnMesh => this.m_agent != null && this.m_agent.enabled && this.m_agent.isOnNavMesh;

	[DisplayPlay(19)]
	public bool IsRunning => this.IsOnMesh && !this.m_agent.isStopped;

	[DisplayPlay(22)]
	public Vector3 Velocity
	{
		get
		{
			if (!this.IsDebugActive)
			{
				return Vector3.zero;
			}
			return this.m_agent.velocity;
		}
	}

	[DisplayPlay(25)]
	public float Separation
	{
		get
		{
			if (!this.IsDebugActive)
			{
				return 0f;
			}
			// Gap between the transform and the agent's simulated position; it grows when
			// something other than the agent moves the transform, as when updatePosition is off.
			return Vector3.Distance(this.m_agent.transform.position, this.m_agent.nextPosition);
		}
	}

	[DisplayPlay(28)]
	public float RemainingDistance
	{
		get
		{
			if (!this.IsOnMesh)
			{
				return 0f;
			}
			return this.m_agent.remainingDistance;
		}
	}

	[DisplayPlay(31)]
	public NavMeshPathStatus PathStatus
	{
		get
		{
			if (!this.IsDebugActive)
			{
				return NavMeshPathStatus.PathComplete;
			}
			return this.m_agent.pathStatus;
		}
	}

	[DisplayPlay(34)]
	public bool HasPath
	{
		get
		{
			if (!this.IsDebugActive)
			{
				return false;
			}
			return this.m_agent.hasPath;
		}
	}

	[DisplayPlay(37)]
	public bool IsPathPending
	{
		get
		{
			if (!this.IsDebugActive)
			{
				return false;
			}
			return this.m_agent.pathPending;
		}
	}

	[DisplayPlay(40)]
	public bool IsPathStale
	{
		get
		{
			if (!this.IsDebugActive)
			{
				return false;
			}
			return this.m_agent.isPathStale;
		}
	}

	[DisplayPlay(43)]
	public bool IsOnNavMesh
	{
		get
		{
			if (!this.IsDebugActive)
			{
				return false;
			}
			return this.m_agent.isOnNavMesh;
		}
	}

	[DisplayPlay(46)]
	public bool IsOnNavMeshLink
	{
		get
		{
			if (!this.IsDebugActive)
			{
				return false;
			}
			return this.m_agent.isOnOffMeshLink;
		}
	}

	[DisplayPlay(49)]
	public string Area
	{
		get
		{
			if (!this.IsOnMesh)
			{
				return string.Empty;
			}
			NavMeshHit navMeshHit;
			// A result of -1 is taken to mean there is no link area, so the area is read by
			// sampling the path at the agent's current position over all areas.
			int area = this.m_agent.GetLinkArea();
			if (area == -1)
			{
				this.m_agent.SamplePathPosition(-1, 0f, out navMeshHit);
				area = MathUtil.GetLog2Floor(navMeshHit.mask);
			}
			// A negative index yields an empty string instead of a name lookup.
			if (area >= 0)
			{
				return NavMesh.GetAreaNames().At(area, null);
			}
			return string.Empty;
		}
	}

	private void Awake()
	{
		this.m_agent = base.GetComponent<NavMeshAgent>();
	}

	[Button(ButtonFlags.SpacingBefore)]
	private void ResetAgent()
	{
		// The destination is read before Warp so the same target can be requested again after the
		// agent is re-placed.
		Vector3 destination = this.m_agent.destination;
		this.m_agent.Warp(this.m_agent.transform.position);
		this.m_agent.SetDestination(destination);
	}
}
