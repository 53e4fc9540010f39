/*
 * Describes one paint-camera viewpoint in the scene, with its orbit or first-person limits, a
 * localized display name and a sort order. Zero distances mark a first-person camera. Azimuth
 * bounds at ±360 mean free rotation, which the effective properties turn into float extremes.
 */
using System;
using UnityEngine;

[Serializable]
public struct PaintCameraLimits
{
    [Tooltip("Orbit camera min distance, zero for FPS camera")]
    public float MinDistance;
    [Tooltip("Orbit camera max distance, zero for FPS camera")]
    public float MaxDistance;
    [Tooltip("Minimum camera elevation")]
    public float MinElevation;
    [Tooltip("Maximum camera elevation")]
    public float MaxElevation;
    [Tooltip("Minimum azimuth, minus 360 for unlimited")]
    public float MinAzimuth;
    [Tooltip("Maximum azimuth, 360 for unlimited")]
    public float MaxAzimuth;

    /// <summary>
    /// Azimuth counts as limited only when both bounds lie strictly inside ±360. For example, Min
    /// -360 with Max 90 still counts as unlimited, and both bounds are then ignored.
    /// </summary>
    public bool LimitAzimuth => MinAzimuth > -360f && MaxAzimuth < 360f;
    /// <summary>
    /// With float.MinValue and float.MaxValue as bounds, clamping against the effective values
    /// leaves any angle unchanged.
    /// </summary>
    public float MinAzimuthEffective => LimitAzimuth ? MinAzimuth : float.MinValue;
    public float MaxAzimuthEffective => LimitAzimuth ? MaxAzimuth : float.MaxValue;

    public static readonly PaintCameraLimits DefaultOrbit = new PaintCameraLimits()
    {
        MinElevation = -89.99f,
        MaxElevation = 89.99f,
        MinAzimuth = -360f,
        MaxAzimuth = 360f,
        MinDistance = 5f,
        MaxDistance = 200f,
    };
    /// <summary>
    /// Uses the same angles as the orbit default, but both distances are zero, which marks
    /// first-person mode according to the field tooltips.
    /// </summary>
    public static readonly PaintCameraLimits DefaultFps = new PaintCameraLimits()
    {
        MinElevation = -89.99f,
        MaxElevation = 89.99f,
        MinAzimuth = -360f,
        MaxAzimuth = 360f,
        MinDistance = 0f,
        MaxDistance = 0f,
    };
}

public class PaintCameraLocation : MonoBehaviour, ILocalizable
{
    [SerializeField]
    private PaintCameraLimits m_limits = PaintCameraLimits.DefaultFps;
    [SerializeField, LocalizedStringFormat("paint.pov.{0}", "Name of the location for paint camera")]
    private LocalizedString m_name = "Location";
    [SerializeField]
    private int m_sortOrder;

    public PaintCameraLimits Limits => m_limits;
    public int SortOrder => m_sortOrder;
    public string Name => m_name;

    void Awake()
    {
        // m_name is passed by reference in ILocalizable.Localize below, so the serialized text is
        // replaced in place once this component wakes.
        LocalizationManager.Localize(this);
    }

    void ILocalizable.Localize(LocalizationProcessor handler)
    {
        handler.Process(ref m_name);
    }
}
