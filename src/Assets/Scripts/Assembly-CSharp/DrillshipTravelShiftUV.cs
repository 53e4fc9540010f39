/*
 * Scrolls texture offsets on a renderer in proportion to how far the parent train has travelled.
 * The same offset is written to every listed texture property each frame.
 */
using UnityEngine;

public class DrillshipTravelShiftUV : MonoBehaviour
{
	[NotNull]
	[SerializeField]
	private string[] m_texturePropertyNames = new string[1] { "_MainTex" };

	[NotNull]
	[SerializeField]
	private Renderer m_target;

	[SerializeField]
	private Vector2 m_offset = Vector2.zero;

	[SerializeField]
	[Tooltip("UV change per meter of travel")]
	private Vector2 m_scale = Vector2.one * 0.01f;

	private Train m_train;

	private int[] m_texturePropertyIds;

	private void Awake()
	{
		// This is cached once; without a Train ancestor, Update does nothing.
		m_train = GetComponentInParent<Train>();
		m_texturePropertyIds = ArrayHelper.Select(m_texturePropertyNames, (string s) => Shader.PropertyToID(s));
	}

	private void Update()
	{
		if (m_train != null)
		{
			// For example, a travel position of 250 with scale (0.01, 0.01) and zero offset gives
			// (2.5, 2.5).
			Vector2 value = m_train.TravelPosition * m_scale + m_offset;
			foreach (int nameID in m_texturePropertyIds)
			{
				// Renderer.material gives this renderer its own material instance, so other
				// renderers sharing the material are not shifted.
				m_target.material.SetTextureOffset(nameID, value);
			}
		}
	}
}
