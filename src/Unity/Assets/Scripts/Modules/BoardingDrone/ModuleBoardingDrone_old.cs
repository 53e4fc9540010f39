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
			((TMP_Text)m_locationText).text = "Ready";
		}
	}

	private void TeleportPlayers(BoxCollider source, BoxCollider target)
	{
		Transform root = ((Component)source).transform.root;
		Vector3 obj = ((Component)source).transform.TransformPoint(source.center);
		QTransform qTransform = new QTransform(((Component)source).transform);
		QTransform qTransform2 = new QTransform(((Component)target).transform);
		QTransform node;
		QTransform localTransform = default(QTransform);
		using ArrayResult<Collider> arrayResult = m_physics.OverlapBox(obj, source.size * 0.5f, ((Component)source).transform.rotation, -37, -1, 0);
		int i = arrayResult.Data.IgnoreRoot(arrayResult.Count, root);
		i = arrayResult.Data.SingleRoot(i);
		for (int j = 0; j < i; j++)
		{
			Transform root2 = ((Component)arrayResult.Data[j]).transform.root;
			node = new QTransform(root2);
			QTransform.CalculateLocalTransform(ref node, ref qTransform, ref localTransform);
			QTransform.CalculateWorldTransform(ref localTransform, ref qTransform2, ref node);
			node.AssignTo(root2);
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
			Vector2 vector = Random.insideUnitCircle * 50f;
			Vector3 origin = position + new Vector3(vector.x, 1000f, vector.y);
			if (m_physics.Raycast(origin, Vector3.down, out hitInfo, 2000f, -5))
			{
				result = true;
			}
		}
		placement = hitInfo.point;
		return result;
	}
}
