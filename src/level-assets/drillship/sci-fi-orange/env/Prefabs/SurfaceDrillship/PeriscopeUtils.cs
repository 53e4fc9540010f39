/*
 * Decides how a drillship's periscope can be used and where its camera goes, and reveals the map
 * around a position. GetState is the entry point. It sorts the camera's drillship into no state, a
 * failure state or a usable one. For a travelling train it calls TryFindLocation, which needs both
 * terrain and a nearby NavMesh point whose height matches the terrain surface.
 */
using System;
using UnityEngine;
using UnityEngine.AI;

public static class PeriscopeUtils
{
    public enum State
    {
        /// <summary>
        /// Negative values are failures and zero means nothing applies; IsValid relies on every
        /// usable state being positive.
        /// </summary>
        WrongPlace = -2,
        WrongState = -1,
        None = 0,
        SurfacePeriscope,
        UndergroundPeriscope,
        CinematicCamera
    }

    public static bool IsValid(this State state)
    {
        return state > 0;
    }

    public static void RevealMap(Vector3 position, int travelLevel)
    {
        // Nothing is revealed when the local player lacks SurfaceMapReveal or travelLevel is
        // negative.
        if (Player.Local.TryGetComponentSafe<SurfaceMapReveal>(out var mapReveal) && travelLevel >= 0)
        {
            mapReveal.Memory.SetCircle(travelLevel, true, position.GetXZ(), mapReveal.Radius);
        }
    }

    public static bool TryFindLocation(Vector2 travelPosition, Vector2 travelHeading, int travelLevel,
        in PeriscopePlacementData settings, out QTransform location)
    {
        if (TerrainInfo.SampleTerrain(travelPosition, travelLevel, out var terrain, out var islandPosition))
        {
            // Find location on terrain, between surface height and underground height
            // only on position that have valid NavMesh
            var filter = new NavMeshQueryFilter
            {
                agentTypeID = settings.NavMeshSampleAgentId,
                areaMask = settings.NavMeshSampleAreaMask
            };

            if (NavMesh.SamplePosition(islandPosition, out var navMeshHit, settings.NavMeshSampleDistance, filter))
            {
                var terrainHeight = terrain.Terrain.SampleHeight(navMeshHit.position);
                // A zero or negative terrain height is rejected. Example: terrain at y=5 with
                // sampled height 3 gives a surface at 8; a NavMesh hit at 8.2 differs by 0.2,
                // which passes the default 0.5.
                if (terrainHeight > 0.0f && Math.Abs(terrain.transform.position.y + terrainHeight - navMeshHit.position.y) 
                    < settings.NavMeshHeightDifference)
                {
                    // The heading is a 2D travel direction, so it is lifted into the XZ plane to
                    // get a level facing.
                    location.Orientation = Quaternion.LookRotation(
                        new Vector3(travelHeading.x, 0.0f, travelHeading.y), Vector3.up);
                    location.Position = navMeshHit.position + Vector3.up * settings.SurfaceHeight;
                    return true;
                }
            }
        }

        location = default;
        return false;
    }

    public static State GetState(this TrainCinematicCamera camera, out QTransform cameraTransform, out int travelLevel)
    {
        // Uses the global gameplay periscope settings and adds no extra area mask.
        return GetState(camera, 0, in GlobalConfig<GameplayConfig>.Value.PeriscopeSettings, out cameraTransform,
            out travelLevel);
    }

    public static State GetState(this TrainCinematicCamera camera,
        in PeriscopePlacementData settings, out QTransform cameraTransform,
        out int travelLevel)
    {
        return GetState(camera, 0, in settings, out cameraTransform, out travelLevel);
    }

    public static State GetState(this TrainCinematicCamera camera, int extraAreaMask,
        in PeriscopePlacementData settings, out QTransform cameraTransform,
        out int travelLevel)
    {
        if (camera == null || camera.Drillship == null)
        {
            cameraTransform = default;
            travelLevel = default;
            return State.None;
        }

        // A drillship that is not a train always gets the surface periscope, with travel level
        // left at 0.
        if (!camera.Drillship.TryCast(out TrainWagons train))
        {
            cameraTransform = camera.PeriscopeLocation;
            travelLevel = default;
            return State.SurfacePeriscope;
        }

        // Outside travel, a finished train gets the surface periscope and an unfinished one gets
        // the cinematic camera.
        if (train.Train.State != TrainState.Travel)
        {
            if (train.Train.HasFinished)
            {
                cameraTransform = camera.PeriscopeLocation;
                travelLevel = train.Train.TravelLevel;
                return State.SurfacePeriscope;
            }

            cameraTransform = camera.CinematicLocation;
            travelLevel = train.Train.TravelLevel;
            return State.CinematicCamera;
        }

        // The underground periscope needs a train that is travelling and finished; travelling and
        // unfinished is WrongState.
        if (!train.Train.HasFinished)
        {
            cameraTransform = default;
            travelLevel = default;
            return State.WrongState;
        }

        // extraAreaMask is ORed in, so it can only widen the accepted areas. Example: areas A|B
        // plus C accept any of A, B or C.
        if (!train.Train.Travel.InArea(settings.PeriscopeAreaMask | extraAreaMask) ||
            !TryFindLocation(train.Train.TravelPosition, train.Train.TravelHeading, train.Train.TravelLevel,
                in settings, out var location))
        {
            cameraTransform = default;
            travelLevel = default;
            return State.WrongPlace;
        }

        cameraTransform = location;
        travelLevel = train.Train.TravelLevel;
        return State.UndergroundPeriscope;
    }
}
