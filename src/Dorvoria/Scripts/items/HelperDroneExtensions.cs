/*
 * Adds helpers that report drone trip progress and duration over several states, plus a chat
 * notice for drone moves. Outgoing trips cover Deploying, Traveling and GoingSurface; return trips
 * cover GoingUnderground, Traveling and Loading.
 */
using Utility;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Extensions for fast codewriting
/// </summary>
public static class HelperDroneExtensions
{
    /// <summary>
    /// State sequences in trip order; progress sums their durations in this order.
    /// </summary>
    static private HelperDroneState[] m_leave = new HelperDroneState[] { HelperDroneState.Deploying, HelperDroneState.Traveling, HelperDroneState.GoingSurface };
    static private HelperDroneState[] m_leaveNoSurface = new HelperDroneState[] { HelperDroneState.Deploying, HelperDroneState.Traveling };
    static private HelperDroneState[] m_return = new HelperDroneState[] { HelperDroneState.GoingUnderground, HelperDroneState.Traveling, HelperDroneState.Loading };

    /// <summary>
    /// Get travel progress of how much of travel transition for current state is completed
    /// </summary>
    public static float GetTravelProgress(this HelperDrone drone, out float duration, bool includeSurfaceTime = true)
    {
        // Fall back on sending or returning
        var states = drone.HasDestination ? (includeSurfaceTime ? m_leave : m_leaveNoSurface) : m_return;
        return GetTravelProgress(drone, (ArrayReader<HelperDroneState>)states, out duration);
    }

    /// <summary>
    /// States before the current one add their full duration to both sums, the current one adds its
    /// elapsed share and later ones add only to the total. For example, with deploy 4, travel 1.5
    /// and surface 1, halfway through travel gives 4.75 / 6.5 ≈ 0.73.
    /// </summary>
    private static float GetTravelProgress(this HelperDrone drone, ArrayReader<HelperDroneState> states, out float duration)
    {
        var currentState = drone.CurrentState;
        var result = 0f;
        var resultDuration = 0f;
        var hasState = true;
        for (int i = 0; i < states.Count; i++)
        {
            var state = states[i];
            if (state == currentState)
            {
                result += (drone.GetProgress(out var progressDuration) * progressDuration);
                resultDuration += progressDuration;
                hasState = false;
            }
            else if (hasState)
            {
                var time = drone.GetStateDuration(state);
                result += time;
                resultDuration += time;
            }
            else
            {
                resultDuration += drone.GetStateDuration(state);
            }
        }
        duration = resultDuration;
        // Returns 0 when the current state is not in the sequence or the total duration is zero.
        return resultDuration > 0f && !hasState ? Mathf.Clamp01(result / resultDuration) : 0f;
    }

    /// <summary>
    /// Calculates time required to go to destination or return, approximate as used during manufacture of drone.
    /// </summary>
    public static float GetTravelDuration(this HelperDrone drone, bool toDestination)
    {
        // Sums full state durations without work time. Deploying uses the module's enable
        // duration, or the estimate when there is no module.
        var states = toDestination ? m_leave : m_return;
        var result = 0f;
        for (int i = 0; i < states.Length; i++)
        {
            var state = states[i];
            var time = drone.GetStateDuration(state);
            result += time;
        }
        return result;
    }

    /// <summary>
    /// Add module moving system message to all players
    /// </summary>
    public static void AddSystemChatMessage(this HelperDroneModule drone, bool surface, GameObject author)
    {
        var key = surface ? "DroneSurfacingChat" : "DroneReturningChat";
        // Posts only in multiplayer, and only when the notification exists and the author has a
        // Player component. The text is formatted with the player's name and the drone name.
        if (NetworkManager.IsMultiplayer)
        {
            if (RuntimeAssetCache<GameResources>.Instance.HudNotifications.TryGetValue(key, out var hudNotification) && author.TryGetComponentSafe(out Player player))
                ChatSync.SystemMessage(string.Format(hudNotification.Text, player.Name, drone.Ui.DroneName), string.Empty);
        }
    }
}
