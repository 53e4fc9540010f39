/*
 * Moves a character along a NavMeshAgent while writing the transform itself, because
 * updatePosition is off, and swaps the agent with a NavMeshObstacle so that only one of them is
 * enabled. SetDestination only records the request; each unpaused Update sends it to the agent
 * once a shared cap on path calculations and a per-agent delay allow it. It then moves by an area
 * plugin, by link traversal or by a speed-clamped step toward nextPosition, and keeps path
 * statistics. With no destination left the agent is turned off and the obstacle on. The agent is
 * placed by sampling the NavMesh near the transform or below it.
 */
using System;
using Unity.AI.Navigation;
using UnityEngine;
using UnityEngine.AI;

public class NavMeshMovement : MonoBehaviour, IPersistentBehaviourPostLoad, IPersistent
{
	[Tooltip("Movement speed")]
	[SerializeField]
	private float m_speed = 5f;

	[Tooltip("Behaviour defining movement on specific area types")]
	[SerializeField]
	private AgentMovementBehaviour[] m_plugins = EmptyArray<AgentMovementBehaviour>.Value;

	[Tooltip("Strictly follow NavMesh links")]
	[SerializeField]
	private bool m_strictLinkRotation = true;

	[Tooltip("Drive agent rotation")]
	[SerializeField]
	private bool m_driveRotation = true;

	[NotNull]
	[SerializeField]
	private NavMeshAgent m_agent;

	[SerializeField]
	private Animator m_animator;

	[NotNull]
	[SerializeField]
	private NavMeshObstacle m_obstacle;

	/// <summary>
	/// Enabled only when EnableAgent cannot place the agent; it is turned off on pause, on disable
	/// and on successful placement.
	/// </summary>
	[Tooltip("Behaviour enabled when agent is off the nav mesh")]
	[SerializeField]
	private Behaviour m_offMeshBehaviour;

	/// <summary>
	/// When set, stale paths do not force re-planning, and GetStatus adds a stuck check.
	/// </summary>
	[Tooltip("Spider special movement")]
	[SerializeField]
	private bool m_isSpider;

	/// <summary>
	/// Set by SetDestination, then overwritten by the agent's own SetDestination result in
	/// StartPath and cleared when the agent is off the mesh.
	/// </summary>
	private bool m_hasDestination;

	/// <summary>
	/// True while the requested destination has not yet been sent to the agent.
	/// </summary>
	private bool m_destinationDirty;

	private Vector3 m_destination;

	/// <summary>
	/// Time.time before which no new path may be started.
	/// </summary>
	private float m_nextPathAllowedAt;

	private AgentMovementBehaviour m_activePlugin;

	private PhysicsScene m_physics;

	/// <summary>
	/// Last nextPosition, used to derive the velocity that feeds the animation.
	/// </summary>
	private Vector3 m_lastPosition;

	private bool m_paused;

	private NavMeshMovementsStats m_stats;

	private float m_normalizedSpeed = 1f;

	/// <summary>
	/// Seeded from the agent's acceleration in Awake and applied only when positive.
	/// </summary>
	private float m_accelerationSpeed = 1f;

	private Vector2 m_smoothVelocity = Vector2.zero;

	private Vector2 m_velocity = Vector2.zero;

	[Validate("NavMeshObstacle should be disabled to prevent warning, which is issues when both NavMeshObstacle and NavMeshAgent is active at the same time")]
	protected bool ValidateObstacle
	{
		get
		{
			// Checked only outside play mode; a null obstacle passes.
			if (!Application.isPlaying && !(m_obstacle == null))
			{
				return !m_obstacle.enabled;
			}
			return true;
		}
	}

	[Validate("NavMeshMovement must be disabled in edit mode", Mode = ValidationInspectorMode.Edit)]
	protected bool ValidateDisabled => !base.enabled;

	[Validate("NavMeshAgent must be disabled in edit mode", Mode = ValidationInspectorMode.Edit)]
	protected bool ValidateAgentDisabled => !m_agent.enabled;

	[Toggle(83)]
	public bool IsPaused
	{
		get
		{
			return m_paused;
		}
		set
		{
			if (value)
			{
				Pause();
			}
			else
			{
				Continue();
			}
		}
	}

	public float Speed
	{
		get
		{
			return m_speed;
		}
		set
		{
			m_speed = value;
		}
	}

	[Display(99)]
	public float NormalizedSpeed
	{
		get
		{
			return m_normalizedSpeed;
		}
		set
		{
			m_normalizedSpeed = value;
		}
	}

	[Display(109)]
	public float AccelerationSpeed
	{
		get
		{
			return m_accelerationSpeed;
		}
		set
		{
			m_accelerationSpeed = value;
		}
	}

	public Vector2 Velocity => m_velocity;

	public Vector2 SmoothVelocity
	{
		get
		{
			return m_smoothVelocity;
		}
		set
		{
			m_smoothVelocity = value;
		}
	}

	[Display(130)]
	public Vector3 Destination
	{
		get
		{
			// Returns the requested destination, which may differ from the agent's current
			// destination.
			return m_destination;
		}
		set
		{
			SetDestination(value);
		}
	}

	[Display(140)]
	public bool HasDestination => m_hasDestination;

	[Display(143)]
	public float PathLength => m_stats.PathLength;

	[Display(146)]
	public int PathCalculationMs => m_stats.PathCalculationMs;

	[Display(149)]
	public int PathCalculationFrames => m_stats.PathCalculationFrames;

	[Display(152)]
	public bool PathPending => m_stats.PathPending;

	/// <summary>
	/// Shared count for all instances; StartPath increments it and StopPath decrements it.
	/// </summary>
	[Display(155)]
	public int PathsCalculating => NavMeshPaths.PathCalculations;

	[DisplayPlay(161)]
	public AgentStatus Status => GetStatus();

	public NavMeshAgent Agent => m_agent;

	/// <summary>
	/// True only while the agent is enabled, which requires a destination and a successful
	/// placement.
	/// </summary>
	public bool IsMoving => m_agent.enabled;

	private void Reset()
	{
		TryGetComponent<Animator>(out m_animator);
		TryGetComponent<NavMeshAgent>(out m_agent);
		TryGetComponent<NavMeshObstacle>(out m_obstacle);
	}

	private void Awake()
	{
		// Falls back to looking up sibling components when the agent was not assigned.
		if (m_agent == null)
		{
			Reset();
		}
		// The transform is moved by UpdateMovement instead of by the agent.
		m_agent.updatePosition = false;
		// Adds 0 to 8 to the priority so agents from one prefab differ; for example, a random
		// value of 0.3 gives 2.4, which rounds to 2.
		m_agent.avoidancePriority += Mathf.RoundToInt(UnityEngine.Random.value * 8f);
		m_physics = base.gameObject.scene.GetPhysicsScene();
		m_accelerationSpeed = m_agent.acceleration;
	}

	private void OnEnable()
	{
		m_paused = false;
		EnableAgent(enable: true);
	}

	private void OnDisable()
	{
		// The path is stopped before the agent is disabled so the shared count is released; the
		// dirty flag makes the destination be sent again on re-enable.
		StopPath();
		EnableAgent(enable: false);
		if (m_hasDestination)
		{
			m_destinationDirty = true;
		}
	}

	private void Update()
	{
		if (m_agent.enabled)
		{
			UpdateAnimation();
		}
		else
		{
			UpdateAnimation(Vector3.zero);
		}
		// Link traversal continues while paused; otherwise the path is cleared and m_destination
		// is zeroed, so any later target more than 0.1 from the origin counts as a change.
		if (m_paused && !m_agent.isOnOffMeshLink)
		{
			if (m_agent.enabled && m_agent.isOnNavMesh && m_agent.hasPath)
			{
				m_agent.ResetPath();
				m_destination = default(Vector3);
			}
			return;
		}
		// Re-planning runs before movement so that a new path is requested before the step is
		// taken; stats are updated last.
		UpdateAgentDestination();
		UpdateMovement();
		UpdatePathStats();
	}

	private void TryPlaceAgentAfterLoad()
	{
		if (TryPlaceAgent(out var hit))
		{
			// TryPlaceAgent returns the mesh point, and baseOffset lifts the transform back to the
			// agent's height.
			base.transform.position = hit.position + Vector3.up * m_agent.baseOffset;
		}
	}

	public void Pause()
	{
		// Only the first Pause acts; Continue just clears the flag, and movement resumes on the
		// next Update.
		if (!m_paused)
		{
			m_paused = true;
			if (m_offMeshBehaviour != null)
			{
				m_offMeshBehaviour.enabled = false;
			}
		}
	}

	public void Continue()
	{
		m_paused = false;
	}

	public void SetDestination(Vector3 target)
	{
		// Changes of 0.1 units or less (squared, 0.01) are ignored; moving the target by 0.05 does
		// not trigger re-planning.
		if ((m_destination - target).sqrMagnitude > 0.010000001f)
		{
			m_destination = target;
			m_destinationDirty = true;
			m_hasDestination = true;
		}
	}

	public void UpdateAnimation(Vector3 velocity)
	{
		// Projecting onto the right and forward axes turns the world velocity into a local
		// (strafe, forward) pair.
		float x = Vector3.Dot(base.transform.right, velocity);
		float y = Vector3.Dot(base.transform.forward, velocity);
		var localVelocity = new Vector2(x, y);
		// Blend factor for each call; with a fixedDeltaTime of 0.02, t is about 0.133, so each
		// call moves about 13% toward the new velocity.
		var t = Mathf.Min(1f, Time.fixedDeltaTime / 0.15f);
		m_smoothVelocity = Vector2.Lerp(m_smoothVelocity, localVelocity, t);
		m_velocity = m_smoothVelocity;
		if (m_animator != null)
		{
			m_animator.SetFloat(AnimatorHash.Strafe, m_velocity.x);
			m_animator.SetFloat(AnimatorHash.Speed, m_velocity.y);
		}
	}

	public void ResetMovement()
	{
		m_agent.updateRotation = m_driveRotation;
		// nextPosition is synced to the transform before placement so the agent does not carry a
		// stale simulated position.
		m_agent.nextPosition = m_agent.transform.position;
		if (TryPlaceAgent(out var hit))
		{
			m_agent.Warp(hit.position + Vector3.up * m_agent.baseOffset);
		}
		m_lastPosition = m_agent.transform.position;
		m_smoothVelocity = Vector2.zero;
		UpdateAnimation(Vector3.zero);
	}

	private void StartPath()
	{
		// A failed request leaves m_hasDestination false, so UpdateMovement turns the agent off on
		// this frame.
		m_hasDestination = m_agent.SetDestination(m_destination);
		if (m_hasDestination)
		{
			NavMeshPaths.PathCalculations++;
			m_nextPathAllowedAt = Time.time + NavMeshPaths.MinPathDelaySeconds;
			m_stats.PathStarted(Vector3.Distance(base.transform.position, m_destination));
		}
	}

	private void StopPath()
	{
		// Decrements only when a path is pending, which keeps the count balanced with StartPath.
		if (m_stats.PathPending)
		{
			m_stats.PathStopped(m_agent.pathStatus);
			NavMeshPaths.PathCalculations--;
		}
	}

	private void EnableAgent(bool enable)
	{
		if (enable)
		{
			// The obstacle is turned off before the agent is enabled. If placement fails, the
			// agent stays disabled and the off-mesh behaviour takes over.
			if (m_obstacle != null)
			{
				m_obstacle.enabled = false;
			}
			if (TryPlaceAgent(out var hit))
			{
				if (m_offMeshBehaviour != null)
				{
					m_offMeshBehaviour.enabled = false;
				}
				m_agent.enabled = true;
				m_agent.updateRotation = m_driveRotation;
				m_agent.Warp(hit.position + Vector3.up * m_agent.baseOffset);
			}
			else if (m_offMeshBehaviour != null)
			{
				m_offMeshBehaviour.enabled = true;
			}
			m_lastPosition = m_agent.transform.position;
			m_smoothVelocity = Vector2.zero;
			return;
		}
		// On disable the animator parameters are zeroed, and the obstacle is enabled only after
		// the agent is off.
		if (m_animator != null)
		{
			m_animator.SetFloat(AnimatorHash.Strafe, 0f);
			m_animator.SetFloat(AnimatorHash.Speed, 0f);
		}
		if (m_offMeshBehaviour != null)
		{
			m_offMeshBehaviour.enabled = false;
		}
		m_agent.enabled = false;
		if (m_obstacle != null)
		{
			m_obstacle.enabled = true;
		}
	}

	private bool TryPlaceAgent(out NavMeshHit hit)
	{
		// First samples within 8 units of the transform. Otherwise it casts 75 units down onto
		// physical layers, ignoring triggers, samples within 8 units of the hit and moves the
		// transform to that point, without baseOffset.
		if (NavMesh.SamplePosition(m_agent.transform.position, out hit, 8f, m_agent.areaMask))
		{
			return true;
		}
		if (m_physics.Raycast(m_agent.transform.position, Vector3.down, out var hitInfo, 75f, Layers.MaskPhysicalObject, QueryTriggerInteraction.Ignore))
		{
			if (!NavMesh.SamplePosition(hitInfo.point, out hit, 8f, m_agent.areaMask))
			{
				return false;
			}
			m_agent.transform.position = hit.position;
			return true;
		}
		return false;
	}

	private void UpdateAnimation()
	{
		Vector3 position = m_agent.nextPosition;
		var offset = position - m_lastPosition;
		// Very small frame times are skipped to avoid a huge velocity, but m_lastPosition is still
		// updated.
		if (Time.deltaTime > 1E-05f)
		{
			UpdateAnimation(offset / Time.deltaTime);
		}
		m_lastPosition = m_agent.nextPosition;
	}

	private bool DestinationChangeRequired()
	{
		if (!m_destinationDirty)
		{
			return false;
		}
		// The checks run in order: a pending request, the global cap, then the per-agent delay.
		if (NavMeshPaths.PathCalculations >= NavMeshPaths.MaximumPathCalculations)
		{
			return false;
		}
		if (Time.time < m_nextPathAllowedAt)
		{
			return false;
		}
		// With no path, or a stale path for a non-spider, re-planning happens at once.
		if (!m_agent.hasPath || (m_agent.isPathStale && !m_isSpider))
		{
			return true;
		}
		// Otherwise it re-plans only when the squared shift exceeds the squared distance left
		// times the coefficient; with 10 units left and a coefficient of 0.04, the target must
		// move more than 2 units.
		float destinationShift = (m_agent.destination - m_destination).sqrMagnitude;
		float sqrDistanceLeft = (m_agent.destination - base.transform.position).sqrMagnitude;
		return destinationShift > sqrDistanceLeft * NavMeshPaths.DestinationDiffCoeff;
	}

	private void UpdateAgentDestination()
	{
		// A stale path with nothing pending marks the destination dirty so that non-spider agents
		// re-plan.
		if (!m_isSpider && m_hasDestination && m_agent.isPathStale && !m_agent.pathPending)
		{
			m_destinationDirty = true;
		}
		if (!DestinationChangeRequired())
		{
			return;
		}
		// The agent must be enabled first, because isOnNavMesh is read below.
		if (!m_agent.enabled)
		{
			EnableAgent(enable: true);
		}
		// The previous path is stopped before a new one starts so that the count is not
		// incremented twice.
		StopPath();
		if (m_agent.isOnNavMesh)
		{
			StartPath();
		}
		else
		{
			// The dropped destination makes UpdateMovement disable the agent.
			m_hasDestination = false;
		}
		m_destinationDirty = false;
	}

	private void UpdateMovement()
	{
		if (!m_hasDestination)
		{
			EnableAgent(enable: false);
			return;
		}
		// An active plugin handles the whole step itself.
		if (UpdatePlugin())
		{
			m_agent.updateRotation = m_driveRotation;
			m_activePlugin.OnUpdate();
			return;
		}
		if (m_agent.isOnOffMeshLink)
		{
			m_agent.updateRotation = m_driveRotation && !m_strictLinkRotation;
			m_agent.FollowLink(m_strictLinkRotation);
			// The transform is snapped to the agent's link position because the agent does not
			// move the transform.
			base.transform.position = m_agent.nextPosition;
			return;
		}
		if (m_agent.isOnNavMesh)
		{
			m_agent.updateRotation = m_driveRotation;
			m_agent.isStopped = false;
			// For example, a speed of 5 with a normalized speed of 0.5 gives 2.5.
			m_agent.speed = m_speed * NormalizedSpeed;
			if (AccelerationSpeed > 0f)
			{
				m_agent.acceleration = AccelerationSpeed;
			}
			float step = m_agent.speed * Time.deltaTime;
			var offset = m_agent.nextPosition - base.transform.position;
			// Limits the transform to speed*deltaTime toward nextPosition and pulls nextPosition
			// back to match. With a speed of 2.5 and a deltaTime of 0.02 the step is 0.05, so an
			// offset of 0.2 moves only 0.05.
			if (offset.sqrMagnitude > step * step)
			{
				Vector3 position = base.transform.position + offset.normalized * m_agent.speed * Time.deltaTime;
				base.transform.position = position;
				m_agent.nextPosition = position;
			}
			else
			{
				base.transform.position = m_agent.nextPosition;
			}
		}
	}

	private void UpdatePathStats()
	{
		if (!m_stats.PathPending)
		{
			return;
		}
		// Ends the stats once the agent has finished calculating or the destination has been
		// dropped.
		if (!m_agent.pathPending || !m_hasDestination)
		{
			StopPath();
		}
		else
		{
			m_stats.UpdatePath();
		}
	}

	private bool UpdatePlugin()
	{
		// The link area is used while the agent is on a link, and the mesh area otherwise.
		AgentMovementBehaviour plugin = (m_agent.isOnOffMeshLink ? GetPlugin(m_agent.GetLinkArea(), isLink: true) : GetPlugin(m_agent.GetMeshArea(), isLink: false));
		if (plugin != m_activePlugin)
		{
			if (m_activePlugin != null)
			{
				m_activePlugin.OnLeave();
			}
			m_activePlugin = plugin;
			// OnEnter runs only when an animator exists, but the plugin still becomes active
			// without one.
			if (m_activePlugin != null && m_animator != null)
			{
				m_activePlugin.OnEnter(m_agent, m_animator);
			}
		}
		return m_activePlugin != null;
	}

	private AgentMovementBehaviour GetPlugin(int area, bool isLink)
	{
		foreach (AgentMovementBehaviour plugin in m_plugins)
		{
			if (plugin.IsActive(m_agent, area, isLink))
			{
				return plugin;
			}
		}
		return null;
	}

	private AgentStatus GetStatus()
	{
		// The order decides which status wins; pause outranks everything else.
		if (m_paused)
		{
			return AgentStatus.Paused;
		}
		if (!HasDestination)
		{
			return AgentStatus.NoDestination;
		}
		// A destination that was already sent while the agent is off the mesh is reported as
		// invalid.
		if (!m_destinationDirty && !m_agent.isOnNavMesh)
		{
			return AgentStatus.InvalidPath;
		}
		if (m_destinationDirty || m_agent.pathPending)
		{
			return AgentStatus.CalculatingPath;
		}
		if (m_agent.pathStatus == NavMeshPathStatus.PathInvalid)
		{
			return AgentStatus.InvalidPath;
		}
		// A spider with a stale path, no velocity and a transform that has not moved since the
		// last recorded position is treated as stuck.
		if (m_isSpider && m_agent.isPathStale && m_agent.velocity.sqrMagnitude == 0f && m_lastPosition == base.transform.position)
		{
			return AgentStatus.InvalidPath;
		}
		// Beyond the stopping distance it is Moving; within it, it is ReachedDestination once
		// velocity is zero, and Stopping before that.
		if (m_agent.remainingDistance > m_agent.stoppingDistance)
		{
			return AgentStatus.Moving;
		}
		if (m_agent.velocity.sqrMagnitude == 0f)
		{
			return AgentStatus.ReachedDestination;
		}
		return AgentStatus.Stopping;
	}

	private void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.red;
		Gizmos.DrawWireSphere(Destination, 0.5f);
	}

	void IPersistentBehaviourPostLoad.PostLoad()
	{
		// Placement is run through the scheduler with a zero delay instead of being called
		// directly.
		SchedulerBehaviourExtensions.OnUpdate(this, 0f, delegate(NavMeshMovement m)
		{
			m.TryPlaceAgentAfterLoad();
		}, false);
	}
}
