/*
 * Applies shake offsets to one camera just before it renders by overriding its view matrix.
 * CalculateShake scales the offsets from ShakeRuntime by a per-component factor and the global
 * HeadBobAndShake option. The pre-render hook is registered only while the component is enabled.
 */
using UnityEngine;
using UnityEngine.Serialization;

#pragma warning disable UNT0018

/// <summary>
/// Applies modifications to the camera with runtime shake calculations.
/// </summary>
public class ShakeListener : MonoBehaviour
{
	[SerializeField, FormerlySerializedAs("MagnitudeScale")]
	float m_magnitudeScale = 1f;
	[NotNull, SerializeField]
	Camera m_camera;

	Camera.CameraCallback m_preRender;

	protected void Awake()
	{
		m_preRender = OnCameraPreRender;
	}

	protected void OnEnable()
	{
		Camera.onPreRender += m_preRender;
	}

	protected void OnDisable()
	{
		Camera.onPreRender -= m_preRender;
	}

	void OnCameraPreRender(Camera camera)
	{
		if (m_camera == camera)
		{
			CalculateShake(out var positionOffset, out var rotationOffsetEuler);

			var trs = Matrix4x4.TRS(positionOffset, Quaternion.Euler(rotationOffsetEuler), Vector3.one);
			
			// Negating the third row flips Z, because Unity's view matrix follows the OpenGL
			// convention in which the camera looks down negative Z.
			trs.m20 *= -1; trs.m21 *= -1; trs.m22 *= -1; trs.m23 *= -1;

			m_camera.worldToCameraMatrix = trs * transform.worldToLocalMatrix;
		}
	}

	public void CalculateShake(out Vector3 positionOffset, out Vector3 rotationOffsetEuler)
	{
		ShakeRuntime.CalculateAll(transform.position, out positionOffset, out rotationOffsetEuler);
		positionOffset = positionOffset * (m_magnitudeScale * Options.Instance.HeadBobAndShake);
		rotationOffsetEuler = rotationOffsetEuler * (m_magnitudeScale * Options.Instance.HeadBobAndShake);
	}
}
