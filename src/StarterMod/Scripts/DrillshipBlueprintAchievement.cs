/*
 * When enabled, completes the drillship download achievement if it is still open and startup
 * settings carry a drillship path, then disables itself.
 */
using UnityEngine;

public class DrillshipBlueprintAchievement : MonoBehaviour {
    private void OnEnable() {
        if ( !Achievements.DrillshipDownload.IsCompleted && StartupGameSettings.Current.DrillshipPath != null ) {
            TriggerAchievement();
        }
    }

    private void TriggerAchievement() {
        Achievements.DrillshipDownload.SetCompleted();
        enabled = false;
    }
}
