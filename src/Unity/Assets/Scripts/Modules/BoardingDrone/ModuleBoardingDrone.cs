/*
 * Lets a user on a travelling train reach the ground and return. Each frame, Update recomputes
 * whether the module is active, shows the indicator to match, and recalls any existing drone while
 * inactive. TryGetCallSite picks the drone location closest to the user within range of the
 * train's travel position, and accepts it only inside the call distance. SendDrone then deploys
 * the drone to that site, creating it on first use. SendUser and ReturnUser teleport the user to a
 * random location or back to the teleport pad, and do nothing while inactive.
 */
using UnityEngine;
using UnityEngine.AI;

public class ModuleBoardingDrone : MonoBehaviour
{
	[SerializeField]
	[Tooltip("Maximum distance boarding drone can travel horizontally (depth is not taken into account)")]
	private float m_range = 50f;

	[SerializeField]
	[Tooltip("Maximum distance from which the boarding drone can be called")]
	private float m_callDistance = 100f;

	[SerializeField]
	private GameObject m_indicator;

	[SerializeField]
	[NavMeshAreaMask]
	private int m_areaMask;

	[NotNull]
	[SerializeField]
	private Transform m_teleportPad;

	[NotNull]
	[SerializeField]
	private BoardingDrone m_dronePrefab;

	private Train m_train;

	private bool m_isActive;

	private PhysicsScene m_physics;

	private BoardingDrone m_drone;

	public bool IsActive => m_isActive;

	public BoardingDrone Drone => m_drone;

	private void Awake()
	{
		m_train = GetComponentInParent<Train>();
		m_physics = base.gameObject.scene.GetPhysicsScene();
	}

	private void Update()
	{
		UpdateIsActive();
		if (m_indicator != null)
		{
			m_indicator.SetActive(m_isActive);
		}
		if (!m_isActive && m_drone != null)
		{
			m_drone.Return();
		}
	}

	private void UpdateIsActive()
	{
		// Active only when the train has finished, is in the Travel state, and its travel area
		// mask shares at least one bit with the configured NavMesh area mask.
		m_isActive = m_train.HasFinished && m_train.State == TrainState.Travel && (m_train.Travel.AreaMask & m_areaMask) != 0;
	}

	public bool TryGetCallSite(GameObject user, out BoardingDroneLocation site)
	{
		site = BoardingDroneLocation.FindClosest(m_train.TravelPosition, m_train.TravelLevel, m_range, user.transform.position.GetXZ());
		if (!(site != null))
		{
			return false;
		}
		// Compares squared distances to avoid a square root; with the default call distance of
		// 100, the site must satisfy sqrMagnitude < 10000. Unlike the range search, this uses full
		// 3D distance.
		return (site.transform.position - user.transform.position).sqrMagnitude < m_callDistance * m_callDistance;
	}

	public void SendDrone(BoardingDroneLocation site)
	{
		if (m_drone == null)
		{
			// The drone is instantiated once, at the first site it is sent to, and is reused for
			// every later call.
			m_drone = Object.Instantiate(m_dronePrefab, site.transform.position, site.transform.rotation);
			m_drone.Initialize(this);
		}
		m_drone.DeployTo(site);
	}

	public void SendUser(GameObject user)
	{
		if (m_isActive && BoardingDroneLocation.TryGetRandom(m_train.TravelPosition, m_train.TravelLevel, m_range, 2f, 0.5f, 0.2f, out var location))
		{
			user.transform.SetPositionAndRotation(location.transform.position, location.transform.rotation);
		}
	}

	public void ReturnUser(GameObject user)
	{
		if (m_isActive)
		{
			user.transform.SetPositionAndRotation(m_teleportPad.transform.position, m_teleportPad.transform.rotation);
		}
	}
}
