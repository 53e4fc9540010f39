/*
 * Keeps serialized settings (a camera, an output texture, objects to disable and a default 2048 by
 * 2048 size) and validates that its GameObject carries the EditorOnly tag.
 */
#pragma warning disable 0649

using UnityEngine;

public class MapGenerator : MonoBehaviour
{
	[NotNull][SerializeField] private Camera m_camera;
	[NotNull][SerializeField] private Texture2D m_output;
	[NotNull][SerializeField] private GameObject[] m_disabledObjects = EmptyArray<GameObject>.Value;
	[SerializeField] private int m_width = 2048;
	[SerializeField] private int m_height = 2048;

	[Validate("MapGenerator must be on EditorOnly GameObject")]
	private bool IsEditorOnly => gameObject.CompareTag("EditorOnly");
}
