/*
 * Spreads HeightMapEnforce updates over fixed steps, with each step updating a batch taken from
 * the front of the tracked list.
 */
using System;
using UnityEngine;

public class HeightMapEnforceProcess : MonoBehaviour
{
    [RuntimeInitializeOnLoadMethod]
    static void Init()
    {
        ApplicationCallbacks.BeginFixedUpdate += EnforeHeightMaps;
    }

    static void EnforeHeightMaps()
    {
        var list = TrackingHandler<HeightMapEnforce>.Instances;
        // At least 20 or a fifth of all instances, capped at the count: 200 instances give 40 per
        // step, 50 give 20, and 10 give 10.
        var count = Math.Min(list.Count, Math.Max(20, Mathf.CeilToInt(list.Count / 5f)));
        for (var i = 0; i < count; i++)
        {
            var inst = list.First;
            // Each instance is moved to the back before updating, so the next step's batch starts
            // with instances not yet updated.
            TrackingHandler<HeightMapEnforce>.MoveInstanceLast(inst);
            inst.UpdatePosition();
        }
    }
}
