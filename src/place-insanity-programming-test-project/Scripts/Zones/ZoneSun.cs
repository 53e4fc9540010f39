/*
 * While one camera renders, turns the scene's sun light off if no active zone overlaps the sun
 * layers, and turns it back on afterwards. Zone changes recompute that flag, and render-pipeline
 * callbacks for that camera apply it.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class ZoneSun : ZoneBehaviour
{
	[SerializeField]
	[NotNull]
	private Camera m_camera;

	[SerializeField]
	private LayerMask m_sunLayers = Layers.GetMask(Layers.MainZone);

	private bool m_hasSun;

	private System.Action<ScriptableRenderContext, Camera> m_begin;

	private System.Action<ScriptableRenderContext, Camera> m_end;

	/// <summary>
	/// Awake runs before OnEnable, so these cached handlers exist before they are subscribed, and
	/// the same instances are unsubscribed later.
	/// </summary>
	protected void Awake()
	{
		m_begin = OnCameraPreRender;
		m_end = OnCameraPostRender;
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		Refresh(ActiveZones);
		RenderPipelineManager.beginCameraRendering += m_begin;
		RenderPipelineManager.endCameraRendering += m_end;
	}

	protected override void OnDisable()
	{
		RenderPipelineManager.beginCameraRendering -= m_begin;
		RenderPipelineManager.endCameraRendering -= m_end;
		base.OnDisable();
	}

	private void OnCameraPreRender(ScriptableRenderContext arg1, Camera arg2)
	{
		if (m_camera == arg2)
		{
			RenderSettings.sun.enabled = m_hasSun;
		}
	}

	private void OnCameraPostRender(ScriptableRenderContext arg1, Camera arg2)
	{
		if (m_camera == arg2)
		{
			// Turns the sun back on after this camera, so other cameras still render with it.
			RenderSettings.sun.enabled = true;
		}
	}

	private void OnValidate()
	{
		Refresh(ActiveZones);
	}

	public override void OnActiveZonesChanged(System.Collections.Generic.ListReader<Zone> activeZones)
	{
		Refresh(activeZones);
	}

	public override void OnPrimaryZoneChanged(Zone oldZone, Zone newZone)
	{
	}

	public override void OnZoneEnter(Zone zone)
	{
	}

	public override void OnZoneLeave(Zone zone)
	{
	}

	private void Refresh(System.Collections.Generic.ListReader<Zone> activeZones)
	{
		// With no active zones the sun stays on; otherwise it is on only when some zone's layer
		// mask shares a bit with m_sunLayers.
		if (activeZones.Count > 0)
		{
			m_hasSun = false;
			foreach (Zone activeZone in activeZones)
			{
				if (((int)activeZone.LayerMask & (int)m_sunLayers) != 0)
				{
					m_hasSun = true;
					break;
				}
			}
		}
		else
		{
			m_hasSun = true;
		}
	}
}
