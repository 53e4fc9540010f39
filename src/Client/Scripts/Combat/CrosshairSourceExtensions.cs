/*
 * Resolves the ToolUser a crosshair follows. It uses the provider's user when a provider exists,
 * and otherwise a component cached from the local player.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

public static class CrosshairSourceExtensions
{
    public static bool TryCacheUser(this ICrosshairSourceProvider source, ref ToolUser user)
    {
        if (source != null) {
            user = source.ToolUser;
            return user != null;
        }

        return Player.Local.TryCacheComponentSafe(ref user);
    }
}
