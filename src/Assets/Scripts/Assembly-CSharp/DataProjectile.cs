/*
 * Data component for a projectile: hit stats, source, gravity factor, distance traveled and
 * velocities.
 */
using UnityEngine;

public class DataProjectile : DataComponent
{
    public HitStats Stats;

    public ObjectReference Source;

    public float GravityFactor;

    public float DistanceTraveled;

    public Vector3 LinearVelocity;

    public Vector3 AngularVelocity;
}
