/*
 * Shows the image and scales it uniformly along m_curve from time 0. Once the curve's last key
 * time is reached, it disables itself and, if set, hides the image.
 */
using UnityEngine;
using UnityEngine.UI;

public class UniformImageScaler : MonoBehaviour
{
	[SerializeField, Tooltip("Resize image")] private Image m_image;
	[SerializeField, Tooltip("Resizing curve")] private AnimationCurve m_curve = new AnimationCurve();
	[SerializeField, Tooltip("Disable image when resizing is done")] private bool m_hideImage;

	private float m_time;

	private void OnEnable()
	{
		m_image.enabled = true;
		m_time          = 0;
		float value = m_curve.Evaluate(m_time);
		m_image.transform.localScale = new Vector3(value, value, value);
	}

	private void Update()
	{
		// Unscaled time keeps the animation running even when the time scale is zero.
		m_time += Time.unscaledDeltaTime;
		if (m_time >= AnimationCurves.LastKeyTime(m_curve))
		{
			if (m_hideImage)
			{
				m_image.enabled = false;
			}

			enabled = false;
		}

		// Still evaluated in the finishing frame, so the image ends at the curve's value at that
		// time.
		float value = m_curve.Evaluate(m_time);
		m_image.transform.localScale = new Vector3(value, value, value);
	}
}
