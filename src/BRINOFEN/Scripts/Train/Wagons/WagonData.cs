/*
 * Per-wagon runtime record: placement numbers are plain fields, while effects, coupler and
 * corridor are read through Wagon on every access, so Wagon must be set.
 */
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Used to process wagons during runtime.
/// </summary>
public struct WagonData
{
    public Wagon Wagon;
    public NetworkIdentity Identity;
    public WagonEffects Effects => Wagon.Effects;
    public QTransform WheelLocalTransform;
    public Transform FrontCoupler => Wagon.FrontCoupler;
    public float WheelBase;
    public float FrontOverhang;
    public float RearOverhang;
    public WagonCorridor RearCorridor => Wagon.RearCorridor;
}
