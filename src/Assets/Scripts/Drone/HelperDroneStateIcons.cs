/*
 * Asset holding the status sprites for drone modules. GetStateIcon covers the drone's own states;
 * Destroyed, ModuleClosed and NotFunctional are read directly by the module UI.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Game/HelperDroneStateIcons")]
public class HelperDroneStateIcons : ScriptableObject {
    public Sprite Ready;
    public Sprite Deploying;
    public Sprite Loading;
    public Sprite Traveling;
    public Sprite Returning;
    public Sprite GoingSurface;
    public Sprite GoingUnderground;
    public Sprite Working;
    public Sprite Destroyed;
    public Sprite ModuleClosed;
    public Sprite NotFunctional;

    public Sprite GetStateIcon(HelperDroneState state, bool hasDestination) {
        switch (state) {
            case HelperDroneState.Ready:
                return Ready;
            case HelperDroneState.Deploying:
                return Deploying;
            case HelperDroneState.Loading:
                return Loading;
            case HelperDroneState.Traveling: {
                // A Traveling drone with no destination is shown as returning home.
                if (!hasDestination) {
                    return Returning;
                }

                return Traveling;
            }
            case HelperDroneState.GoingSurface:
                return GoingSurface;
            case HelperDroneState.GoingUnderground:
                return GoingUnderground;
            case HelperDroneState.Working:
                return Working;
            // States not listed get no icon.
            default:
                return null;
        }
    }
}
