/*
 * Turns a train's state into progress fractions for its journey, weighting each phase by its
 * expected duration. AccumulateProgress is the shared step, called once per phase in journey
 * order. It treats phases before the train's current state as done, the current one at its
 * measured progress, and later ones as not started. The Calculate methods choose which phases to
 * chain, sum the times and divide. The Get methods supply per-state progress and duration from
 * path positions, speeds, travel distance or wagon durations.
 */
using UnityEngine;

public static class TrainProgressHelper
{
    /// Calculates the progress, where 0 means that the train just started to pack and 1 means that the train is at the destination.
    public static float CalculateProgress(this Train train, LandingSite lastStoppedLandingSite, bool lastStoppedOnSurface)
    {
        // A finished train, or one with no known start site, reports complete; the Travel phase
        // below needs that site to measure distance.
        if (train.HasFinished || lastStoppedLandingSite == null)
            return 1.0f;

        float totalTime = 0.0f;
        float elapsedTime = 0.0f;
        bool processedCurrent = false;

        // A train that stopped on the surface packs and goes underground before travelling.
        if (lastStoppedOnSurface)
        {
            AccumulateProgress(train, ref totalTime, ref elapsedTime, TrainState.Pack, ref processedCurrent, lastStoppedLandingSite);
            AccumulateProgress(train, ref totalTime, ref elapsedTime, TrainState.Underground, ref processedCurrent, lastStoppedLandingSite);
            AccumulateProgress(train, ref totalTime, ref elapsedTime, TrainState.Travel, ref processedCurrent, lastStoppedLandingSite);

            // The Surface phase is added only for a surface target when a target exists.
            if (train.TargetSurface && train.Target != null)
            {
                AccumulateProgress(train, ref totalTime, ref elapsedTime, TrainState.Surface, ref processedCurrent, lastStoppedLandingSite);
            }
        }
        else
        {
            // Otherwise the journey starts with travel, and Surface is added for a surface target
            // or when there is no target.
            AccumulateProgress(train, ref totalTime, ref elapsedTime, TrainState.Travel, ref processedCurrent, lastStoppedLandingSite);

            if (train.TargetSurface || train.Target == null)
            {
                AccumulateProgress(train, ref totalTime, ref elapsedTime, TrainState.Surface, ref processedCurrent, lastStoppedLandingSite);
            }
        }

        // Example: Pack 2 s done, Underground 4 s half done and Travel 6 s not started give
        // elapsed 2 + 2 + 0 = 4 over 12, about 0.33. If the current state is none of the chained
        // phases, every phase counts as done and the result is 1.
        if (totalTime > 0.0f)
        {
            return Mathf.Clamp01(elapsedTime / totalTime);
        }

        return 1.0f;
    }

    public static float CalculateSurfaceDeployProgress(this Train train, out float totalTime)
    {
        totalTime = 0.0f;

        float elapsed = 0.0f;
        bool processedCurrent = false;
        // A null start site is fine here because neither Surface nor Deploy reads it.
        AccumulateProgress(train, ref totalTime, ref elapsed, TrainState.Surface, ref processedCurrent, null);
        AccumulateProgress(train, ref totalTime, ref elapsed, TrainState.Deploy, ref processedCurrent, null);

        if (totalTime > 0.0f)
        {
            return Mathf.Clamp01(elapsed / totalTime);
        }

        return 1.0f;
    }

    public static float CalculatePackUndergroundProgress(this Train train, out float totalTime)
    {
        totalTime = 0.0f;

        float elapsed = 0.0f;
        bool processedCurrent = false;
        // A null start site is fine here because neither Pack nor Underground reads it.
        AccumulateProgress(train, ref totalTime, ref elapsed, TrainState.Pack, ref processedCurrent, null);
        AccumulateProgress(train, ref totalTime, ref elapsed, TrainState.Underground, ref processedCurrent, null);

        if (totalTime > 0.0f)
        {
            return Mathf.Clamp01(elapsed / totalTime);
        }

        return 1.0f;
    }

    public static float CalculateDeployInterpolator(this Train train)
    {
        // While deploying, this follows wagon effect progress upward. While packing, it runs down
        // from 1 as packing advances. Any other state gives 0.
        if (train.State == TrainState.Deploy)
        {
            return train.Wagons.GetEffectProgress(deploy: true);
        }
        else if (train.State == TrainState.Pack)
        {
            return 1.0f - train.Wagons.GetEffectProgress(deploy: false);
        }

        return 0.0f;
    }

    public static void AccumulateProgress(Train train, ref float totalTime, ref float elapsedTime, TrainState state, ref bool processedCurrent, LandingSite startLocation)
    {   
        // Until the current state is reached, a phase counts as fully done (1); after it, as not
        // started (0).
        float currentProgress = processedCurrent ? 0.0f : 1.0f;

        // Only the first phase matching the train's state uses measured progress, so chaining the
        // same state twice cannot count it twice.
        if (processedCurrent == false && train.State == state)
        {
            currentProgress = GetStateProgress(train, state, startLocation);
            processedCurrent = true;
        }

        float stateTotalTime = GetStateTotalTime(train, state, startLocation);

        elapsedTime += stateTotalTime * currentProgress;
        totalTime += stateTotalTime;
    }

    public static float GetSurfaceCancelTime(this Train train)
    {
        // Time at Speed to cover the path from its start to the surface cancel position.
        return (train.SurfaceCancelPosition - train.Path.StartPosition) / train.Speed;
    }

    public static float GetSurfaceProgress(this Train train)
    {
        // InverseLerp clamps to 0..1, so positions before the start or past the dive point read as
        // 0 or 1.
        return Mathf.InverseLerp(train.Path.StartPosition, train.Path.DivePosition, train.Position);
    }

    public static float GetUndergroundProgress(this Train train)
    {
        return Mathf.InverseLerp(train.Path.DivePosition, train.Path.EndPosition, train.Position);
    }

    public static float GetSurfaceTotalTime(Train train)
    {
        return (train.Path.DivePosition - train.Path.StartPosition) / train.Speed;
    }

    public static float GetUndergroundTotalTime(Train train)
    {
        return (train.Path.EndPosition - train.Path.DivePosition) / train.Speed;
    }

    public static float GetStateProgress(this Train train, TrainState state, LandingSite travelStartLocation = null)
    {
        if (state == TrainState.Underground)
        {
            return GetUndergroundProgress(train);
        }
        else if (state == TrainState.Surface)
        {
            return GetSurfaceProgress(train);
        }
        else if (state == TrainState.Travel)
        {
            // Example: 100 units from the start site to the target with 25 left gives 1 - 25/100 =
            // 0.75. A zero start distance counts as finished.
            float distance = Vector2.Distance(travelStartLocation.TravelPosition, train.TravelTarget);
            float progress = Vector2.Distance(train.TravelPosition, train.TravelTarget);
            if (distance > 0.0f)
                return Mathf.Clamp01(1.0f - progress / distance);
            else
                return 1.0f;
        }

        // Remaining states use wagon effect progress, in deploy mode only for Deploy.
        return train.Wagons.GetEffectProgress(deploy: state == TrainState.Deploy);
    }

    public static float GetStateTotalTime(this Train train, TrainState state, LandingSite travelStartLocation = null)
    {
        if (state == TrainState.Underground)
        {
            return GetUndergroundTotalTime(train);
        }
        else if (state == TrainState.Surface)
        {
            return GetSurfaceTotalTime(train);
        }
        else if (state == TrainState.Travel)
        {
            // Travel time uses UndergroundSpeed, while the Surface and Underground path segments
            // use Speed.
            return Vector2.Distance(travelStartLocation.TravelPosition, train.TravelTarget) / train.UndergroundSpeed;
        }
        else if (state == TrainState.Deploy)
        {
            return train.Wagons.DeployDuration;
        }

        // Any state not handled above, Pack included, takes the wagons' pack duration.
        return train.Wagons.PackDuration;
    }

    public static float GetStateElapsedTime(this Train train, TrainState state, LandingSite travelStartLocation = null)
    {
        return train.GetStateProgress(state, travelStartLocation) * train.GetStateTotalTime(state, travelStartLocation);
    }
}
