/*
 * Extension methods that answer questions about a whole train by combining per-wagon answers:
 * whether deploy or pack effects are done and how far they have progressed, setting those effects
 * on wagons and packable modules, and whether a point, grid or player belongs to the wagons. Most
 * methods walk wagons.Wagons and stop at the first wagon that decides the result. IsOnBoard
 * chooses between parenting and interior containment depending on whether the train is deployed,
 * and HasPlayerOnBoard builds on it.
 */
using UnityEngine;

public static class TrainWagonExtensions
{
    /// <summary>
    /// True only when every wagon reports the effect finished; with no wagons it returns true.
    /// </summary>
    public static bool HasEffectFinished(this TrainWagons wagons, bool deploy)
    {
        foreach (WagonData wagon in wagons.Wagons)
        {
            if (!wagon.Effects.HasFinished(deploy))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Returns the lowest progress of any wagon, starting from 1, so no wagons give 1. Example:
    /// wagons at 0.4 and 0.9 give 0.4.
    /// </summary>
    public static float GetEffectProgress(this TrainWagons wagons, bool deploy)
    {
        float result = 1.0f;
        foreach (WagonData wagon in wagons.Wagons)
        {
            float progress = deploy ? wagon.Effects.DeployProgress : wagon.Effects.PackProgress;
            if (progress < result)
            {
                result = progress;
            }
        }

        return result;
    }

    public static void SetEffectTime(this TrainWagons wagons, bool deploy, float time)
    {
        foreach (PackableModule module in wagons.Core.Modules)
        {
            // A module is set to Deploying only when deploying and its DeployState is set;
            // otherwise it is set to Packing. The second argument is true once time reaches 2, so
            // a time of 2.5 passes true and 1.0 passes false.
            module.SetTargetState(deploy && module.DeployState ? PackableState.Deploying : PackableState.Packing, time >= 2.0f);
        }

        foreach (WagonData wagon in wagons.Wagons)
        {
            wagon.Effects.SetState(deploy, time);
        }
    }

    /// <summary>
    /// True as soon as any wagon is within the inflated proximity of the position; the inflation
    /// defaults to 0.01.
    /// </summary>
    public static bool IsInProximity(this TrainWagons wagons, Vector3 position, float inflationSize = 0.01f)
    {
        foreach (WagonData wagon in wagons.Wagons)
        {
            if (wagon.Wagon.IsInProximity(position, inflationSize))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Compares grid references by index and returns the first matching wagon index, or -1 when no
    /// wagon owns the grid.
    /// </summary>
    public static int FindSegmentIndex(this TrainWagons wagons, GridContainer grid)
    {
        for (int i = 0; i < wagons.WagonCount; i++)
        {
            if (wagons[i].Wagon.Grid == grid)
            {
                return i;
            }
        }

        return -1;
    }

    public static bool Contains(this TrainWagons wagons, Vector3 worldPosition)
    {
        return wagons.Contains(worldPosition, out _);
    }

    /// <summary>
    /// Reports the first wagon whose interior contains the point; containingWagon is null when none
    /// does.
    /// </summary>
    public static bool Contains(this TrainWagons wagons, Vector3 worldPosition, out Wagon containingWagon)
    {
        foreach (WagonData data in wagons.Wagons)
        {
            if (data.Wagon.Interior.Contains(worldPosition))
            {
                containingWagon = data.Wagon;
                return true;
            }
        }

        containingWagon = null;
        return false;
    }
    
    /// <summary>
    /// Null entries in Player.Players are skipped; any single player inside is enough.
    /// </summary>
    public static bool HasPlayerInside(this TrainWagons wagons)
    {
        foreach (Player player in Player.Players)
        {
            if (player != null && wagons.Contains(player.transform.position))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Unlike HasPlayerInside, this uses IsOnBoard, so on a deployed train it tests parenting
    /// instead of position.
    /// </summary>
    public static bool HasPlayerOnBoard(this TrainWagons wagons)
    {
        foreach (Player player in Player.Players)
        {
            if (player != null && wagons.IsOnBoard(player.transform))
            {
                return true;
            }
        }

        return false;
    }

    public static bool IsOnBoard(this TrainWagons wagons, Transform transform)
    {
        // Deployed is tested as a bit flag, so it matches any state that includes Deployed among
        // other flags.
        if ((wagons.Train.State & TrainState.Deployed) != 0)
        {
            // While on tracks, check whether the transform
            // (in our case player) is parented to the wagons.
            return transform.IsChildOf(wagons.transform);
        }
        else
        {
            // When not deployed, the world position is tested against the wagon interiors instead.
            return wagons.Contains(transform.position);
        }
    }
}
