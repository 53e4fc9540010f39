/*
 * Describes one line-of-sight cast produced by an evaluator and turns it into a Unity physics
 * batch command. The same data serves both a ray cast and a sphere cast. The Converter builds
 * either command type, and CastRadius is dropped for rays.
 */
using System;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;

public struct DetectorCast
{
    public float3 Origin;
    public float3 Direction;
    public float Distance;
    public float CastRadius;
    public QueryParameters Parameters;

    public DetectorCast(float3 origin, float3 direction, float distance, float castRadius, QueryParameters parameters)
    {
        Origin = origin;
        Direction = direction;
        Distance = distance;
        CastRadius = castRadius;
        Parameters = parameters;
    }

    /// <summary>
    /// Builds QueryParameters that hit only layerMask and ignore trigger colliders. Multiple-face
    /// and back-face hits are disabled.
    /// </summary>
    public DetectorCast(float3 origin, float3 direction, float distance, float castRadius, int layerMask)
        : this(origin, direction, distance, castRadius, new QueryParameters(layerMask, false, QueryTriggerInteraction.Ignore, false))
    {

    }

    /// <summary>
    /// Default convert from DetectorCast to RaycastCommand or SpherecastCommand.
    /// </summary>
    public struct Converter : IConverter<DetectorCast, RaycastCommand>, IConverter<DetectorCast, SpherecastCommand>
    {
        /// <summary>
        /// These are explicit interface implementations, so they are reachable only through an
        /// IConverter-typed or generic reference. This lets one struct serve both command types.
        /// </summary>
        RaycastCommand IConverter<DetectorCast, RaycastCommand>.Convert(DetectorCast input)
        {
            return new RaycastCommand(input.Origin, input.Direction, input.Parameters, input.Distance);
        }

        /// <summary>
        /// The sphere cast uses CastRadius as the sphere's radius, whereas the ray command above
        /// has no thickness.
        /// </summary>
        SpherecastCommand IConverter<DetectorCast, SpherecastCommand>.Convert(DetectorCast input)
        {
            return new SpherecastCommand(input.Origin, input.CastRadius, input.Direction, input.Parameters, input.Distance);
        }
    }
}
