/*
 * Drives the alpha of an image from an animation curve using unscaled time, so the fade runs even
 * when time scale is zero. Enabling the component restarts the fade at the curve's start. When the
 * time passes the last key, it invokes the done event, optionally hides the image and disables
 * itself.
 */
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

/// <summary>
/// Fades the screen for the given period of time. 
/// </summary>
public class ImageFade : MonoBehaviour
{
	// Inspector variables

	[Tooltip("Fade image")]
	[SerializeField] private Image m_image;

	[Tooltip("Disable image when fading is done")]
	[SerializeField] private bool m_hideImage;

	[Tooltip("Fading curve - 1 means that the opacity is 1 and thus the screen will be black")]
	[SerializeField] private AnimationCurve m_curve = new();

	[Tooltip("What happens when the fade is done")]
	[SerializeField] private UnityEvent m_fadingDone;

	// Member variables

	private float m_time;

	private void OnEnable()
	{
		m_image.enabled = true;
		m_time = 0;
		float t = m_curve.Evaluate(m_time);
		// Only alpha is changed; the image's RGB stays as it was.
		m_image.color = new Color(m_image.color.r, m_image.color.g, m_image.color.b, t);
	}

	private void Update()
	{
		m_time += Time.unscaledDeltaTime;
		if (m_time >= m_curve.LastKeyTime(0.0f))
		{
			m_fadingDone.Invoke();
			if (m_hideImage)
			{
				m_image.enabled = false;
			}
			enabled = false;
		}
		// Alpha is still applied on the final frame, so the image ends at the curve's value for
		// that time.
		float t = m_curve.Evaluate(m_time);
		m_image.color = new Color(m_image.color.r, m_image.color.g, m_image.color.b, t);
	}
}
