/*
 * Runs version-gated upgrades on freshly loaded options: below version 2 the bindings are rebuilt,
 * and below version 3 the HUD scale is adjusted to the screen.
 */
using UnityEngine;

public static class OptionsCompatibility
{
    public static void ApplyCompatibility(Options options, string json, ref InputBindingOverrideData[] bindings)
    {
        if (options.Version < 2)
        {
            OptionsCompatibilityVersion1.UpgradeBindings(json, out bindings);
        }

        if (options.Version < 3)
        {
            ApplyHudScaleCorrection(options);
        }
    }

    private static void ApplyHudScaleCorrection(Options options)
    {
        if (Screen.height > 1800)
        {
            options.HudScale /= 2;
        }

        if (Screen.width <= 1280)
        {
            // Dividing by .8 enlarges the scale, turning 1 into 1.25.
            options.HudScale /= .8f;
        }
    }
}
