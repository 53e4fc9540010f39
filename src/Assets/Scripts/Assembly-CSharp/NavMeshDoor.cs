/*
 * Gives navigation code access to a door animation on the subpart in m_doorSlot. TryGetDoor caches
 * that component in m_door. Door, CanOpen and Open all go through TryGetDoor. When no door is
 * found they return null, return false or do nothing.
 */
using Unity.AI.Navigation;
using UnityEngine;

public class NavMeshDoor : MonoBehaviour
{
	[SerializeField]
	[NotNull]
	private SubpartSlot m_doorSlot;

	private DoorUseAnimation m_door;

	[HelpBox(MessageType = HelpBoxMessageType.Warning)]
	private string Editor_MissingComponent
	{
		get
		{
			// No warning is shown when a NavMeshLink is present.
			if (!(this.TryGetComponentSafe<NavMeshLink>() == null))
			{
				return null;
			}
			return "NavMeshDoor should be used on objects with NavMeshLink component";
		}
	}

	public SubpartSlot DoorSlot => this.m_doorSlot;

	public DoorUseAnimation Door
	{
		get
		{
			DoorUseAnimation result;
			if (!this.TryGetDoor(out result))
			{
				return null;
			}
			return result;
		}
	}

	public bool CanOpen
	{
		get
		{
			if (!this.TryGetDoor(out var door))
			{
				return false;
			}
			return door.CanOpen;
		}
	}

	public bool TryGetDoor(out DoorUseAnimation door)
	{
		if (this.m_doorSlot.Subpart.TryCacheComponentSafe(ref this.m_door))
		{
			door = this.m_door;
			return true;
		}
		door = null;
		return false;
	}

	public void Open(bool open)
	{
		if (this.TryGetDoor(out var door))
		{
			door.Open(open, false);
		}
	}
}
