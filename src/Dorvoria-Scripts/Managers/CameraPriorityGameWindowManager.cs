using Rock.Attributes;
using UnityEngine;

/// <summary>
/// Used to disable UI when another camera is prioritized.
/// </summary>
public class CameraPriorityGameWindowManager : MonoBehaviour
{
	[NotNull]
	[SerializeField]
	private CameraPriority m_cameraPriority;

	private void Awake()
	{
		m_cameraPriority.ToggledObjects.Add(UiScreenManager<GameWindowManager>.Instance.GetComponent<Canvas>());
	}
}
