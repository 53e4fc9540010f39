/*
 * Caches the scene's physics scene in Awake for its private query helpers, and shows "Ready" in
 * the location text each frame while no active drone is set. TeleportPlayers moves each distinct
 * root object overlapping one box collider to the same relative pose at another box. TryFindPlace
 * looks for ground near a position using random downward raycasts.
 */
using TMPro;
using UnityEngine;

public class ModuleBoardingDrone_old : MonoBehaviour
{
	[SerializeField]
	[ReadOnlyField]
	private BoardingDrone_old m_activeDrone;

	[SerializeField]
	private TextMeshPro m_locationText;

	private PhysicsScene m_physics;

	private void Awake()
	{
		m_physics = base.gameObject.scene.GetPhysicsScene();
	}

	public void GotoSubmarine(GameObject user)
	{
	}

	private void Update()
	{
		if (m_activeDrone == null)
		{
			m_locationText.text = "Ready";
		}
	}

	private void TeleportPlayers(BoxCollider source, BoxCollider target)
	{
		Transform root = source.transform.root;
		Vector3 center = source.transform.TransformPoint(source.center);
		QTransform sourceTransform = new QTransform(source.transform);
		QTransform targetTransform = new QTransform(target.transform);
		QTransform node;
		QTransform localTransform = default(QTransform);
		using ArrayResult<Collider> colliders = m_physics.OverlapBox(center, source.size * 0.5f, source.transform.rotation, -37, -1, 0);
		// Colliders under the source's own root are dropped and the rest reduced to one entry per
		// root, so each passenger is moved once.
		int count = colliders.Data.IgnoreRoot(colliders.Count, root);
		count = colliders.Data.SingleRoot(count);
		for (int j = 0; j < count; j++)
		{
			Transform passengerRoot = colliders.Data[j].transform.root;
			node = new QTransform(passengerRoot);
			// Expresses the passenger in the source box's space, then rebuilds it in the target
			// box's space, preserving its offset and orientation relative to the box.
			QTransform.CalculateLocalTransform(ref node, ref sourceTransform, ref localTransform);
			QTransform.CalculateWorldTransform(ref localTransform, ref targetTransform, ref node);
			node.AssignTo(passengerRoot);
		}
	}

	private bool TryFindPlace(Vector3 position, out Vector3 placement)
	{
		RaycastHit hitInfo = default(RaycastHit);
		bool result = false;
		for (int i = 0; i < 5; i++)
		{
			if (result)
			{
				break;
			}
			Vector2 offset = Random.insideUnitCircle * 50f;
			// Each attempt casts down 2000 units from 1000 units above a random point within 50
			// units horizontally, so hits can lie from 1000 above to 1000 below the position.
			Vector3 origin = position + new Vector3(offset.x, 1000f, offset.y);
			if (m_physics.Raycast(origin, Vector3.down, out hitInfo, 2000f, -5))
			{
				result = true;
			}
		}
		// If every attempt misses, result stays false and placement holds whatever the last
		// raycast left in hitInfo.
		placement = hitInfo.point;
		return result;
	}
}
