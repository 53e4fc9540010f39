/*
 * These are extension helpers for Drillship and Train. They cover destructibility, module
 * enumeration, forwarding registration to a typed system, and pitch, depth and drill lookups. The
 * lookups all read the first wagon, and they return 0 or false when the train has no wagons.
 */
using UnityEngine;

public static class DrillshipExtensions
{
    /// <summary>
    /// Returns true if drillship can be damaged and destroyed.
    /// </summary>
    public static bool IsDestructible(this Drillship drillship) => drillship == null || !drillship.Indestructible;

    public static DrillshipModuleIterator GetModules(this Drillship drillship) => new DrillshipModuleIterator(drillship);

    /// <summary>
    /// This returns true only when the module was not already in the system's set, and only then
    /// are change events raised.
    /// </summary>
    public static bool RegisterSystem<T>(this Drillship drillship, T module) where T : MonoBehaviour, IDrillshipSystem => drillship.GetSystem<T>().Register(module);

    public static bool UnregisterSystem<T>(this Drillship drillship, T module) where T : MonoBehaviour, IDrillshipSystem => drillship.GetSystem<T>().Unregister(module);

    public static float CalculatePitch(this Train drillship)
    {
        if (drillship.Wagons.WagonCount > 0)
        {
            Wagon front = drillship.Wagons[0].Wagon;
            return Vector3.SignedAngle(Vector3.up, front.transform.up, -front.transform.right);
        }
        return 0f;
    }

    public static float CalculatePitchInterpolator(this Train drillship)
    {
        float currentPitch = CalculatePitch(drillship);
        float maxAngle = drillship.Path.Parameters.DigAngle;
        // InverseLerp clamps to [0,1], and *2-1 maps that to [-1,1]. For example, with a DigAngle
        // of 30 and a pitch of 15: 0.75 becomes 0.5. Pitches beyond ±30 clamp to ±1.
        return Mathf.InverseLerp(-maxAngle, maxAngle, currentPitch) * 2f - 1f;
    }

    public static float CalculateDepth(this Train drillship)
    {
        if (drillship.Wagons.WagonCount > 0)
        {
            Wagon front = drillship.Wagons[0].Wagon;
            // Depth is how far the train transform sits above the front wagon's rear tracks, in
            // world y.
            return drillship.transform.position.y - front.RearTracks.transform.position.y;
        }
        return 0f;
    }

    public static float CalculateDepthInterpolator(this Train drillship)
    {
        float currentDepth = CalculateDepth(drillship);
        float maxDepth = drillship.Path.EffectiveDepth;
        // This is clamped to [0,1] over EffectiveDepth, so a negative depth reads as 0.
        return Mathf.InverseLerp(0f, maxDepth, currentDepth);
    }

    public static bool TryGetDrill(this Train train, out DrillHealth drill)
    {
        // This succeeds only when the first wagon is a WagonFirst whose Drill is non-null.
        if (train.Wagons.WagonCount > 0 && train.Wagons.Wagons[0].Wagon is WagonFirst front)
        {
            drill = front.Drill;
            return drill != null;
        }
        drill = null;
        return false;
    }
}
