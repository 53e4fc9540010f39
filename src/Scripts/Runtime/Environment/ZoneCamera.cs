/*
 * Limits a camera's culling mask, and its URP volume layer mask when that component exists, to the
 * layers of the currently active zones. Only the bits in Layers.MaskZones are touched. On enable
 * it saves those bits and applies the active zones, each zone change recomputes them, and on
 * disable the saved bits are put back.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;

public class ZoneCamera : ZoneBehaviour
{
    private Camera m_camera = null;
    private UniversalAdditionalCameraData m_cameraData = null;
    private LayerMask m_originalCullingMask = 0;
    private LayerMask m_originalVolumeLayer = 0;
    
    protected virtual void Awake()
    {
        TryGetComponent(out m_camera);
        TryGetComponent(out m_cameraData);
    }

    protected override void OnEnable()
    {
        // Only the zone bits are saved, so restoring them leaves any later non-zone changes
        // intact.
        m_originalCullingMask = m_camera.cullingMask & Layers.MaskZones;

        if (m_cameraData != null)
            m_originalVolumeLayer = m_cameraData.volumeLayerMask & Layers.MaskZones;

        base.OnEnable();
        // Applies the zones already active at enable time rather than waiting for the next change.
        this.OnActiveZonesChanged(this.ActiveZones);
    }

    protected override void OnDisable() 
    {
        base.OnDisable(); 

        // Discard change at disable
        m_camera.cullingMask = (m_camera.cullingMask & ~Layers.MaskZones) | m_originalCullingMask;

        if (m_cameraData != null)
            m_cameraData.volumeLayerMask = (m_cameraData.volumeLayerMask & ~Layers.MaskZones) | m_originalVolumeLayer;
    }

    public override void OnZoneEnter(Zone zone)
    {
    }

    public override void OnZoneLeave(Zone zone)
    {
    }

    public override void OnActiveZonesChanged(ListReader<Zone> activeZones)
    {
        var zonesMask = 0;

        // Compile camera culling mask, render only
        // active zone masks
        foreach (var zone in activeZones)
            zonesMask |= zone.LayerMask;

        // Masks 0b0010 and 0b0100 give 0b0110; with no active zones, or only empty masks, the main
        // zone is shown.
        zonesMask = zonesMask != 0 ? zonesMask : Layers.MaskMainZone;

        // Clears every zone bit, then sets the computed ones; other layers keep their state.
        m_camera.cullingMask = (m_camera.cullingMask & ~Layers.MaskZones) | zonesMask;

        if (m_cameraData != null)
            m_cameraData.volumeLayerMask = (m_cameraData.volumeLayerMask & ~Layers.MaskZones) | zonesMask;
    }

    public override void OnPrimaryZoneChanged(Zone oldZone, Zone newZone)
    {
    }
}
