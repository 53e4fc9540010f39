/*
 * Finds the TrainWagons above the interior zone that the connection's first player controller is
 * in. Returns null when there is no player controller, no InteriorBehaviour or no zone.
 */
using UnityEngine.Networking;

public static class NetworkConnectionExtensions
{
    #region Public Methods

    public static TrainWagons GetBoardedDrillship(this NetworkConnection connection)
    {
        if (connection.playerControllers.Count > 0 && connection.playerControllers[0].unetView.TryGetComponentSafe(out InteriorBehaviour interiorBehaviour))
        {
            var layer = interiorBehaviour.InteriorZone;
            if (layer != null)
            {
                return layer.Parent.GetComponentInParent<TrainWagons>();
            }
        }

        return null;
    }

    #endregion Public Methods
}
