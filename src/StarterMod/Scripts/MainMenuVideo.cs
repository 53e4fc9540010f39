/*
 * Each instance registers itself while alive, so SetEnabled can toggle the GameObjects of every
 * tracked instance; deactivating one does not untrack it, so it can be reactivated later.
 */
using UnityEngine;

public class MainMenuVideo : MonoBehaviour {
    private void Awake() {
        TrackingHandler<MainMenuVideo>.AddInstance( this );
    }

    private void OnDestroy() {
        TrackingHandler<MainMenuVideo>.RemoveInstance( this );
    }

    public static void SetEnabled( bool enable ) {
        foreach ( MainMenuVideo instance in TrackingHandler<MainMenuVideo>.Instances ) {
            instance.gameObject.SetActive( enable );
        }
    }
}
