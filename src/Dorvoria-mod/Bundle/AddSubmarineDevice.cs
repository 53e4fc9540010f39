/*
 * After the game scene loads, spawns each configured device prefab at its placement on grid 0 of
 * the scene's submarine. The search includes inactive objects, and nothing is spawned when no
 * submarine is found.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Mods/AddSubmarineDevice")]
public class AddSubmarineDevice : ModCallbackAsset {
    [System.Serializable]
    public struct Element {
        [NotNull]
        public GridModule DevicePrefab;
        public GridPlacement Placement;
    }

    public Element[] Elements = EmptyArray<Element>.Value;

    public override void OnGameLoaded(UnityEngine.SceneManagement.Scene gameScene) {
        var submarine = gameScene.Find<Submarine>(true);
        if (submarine != null) {
            var grid = submarine.GetGrid(0);
            foreach (var element in Elements) {
                GridModule.Spawn(element.DevicePrefab, grid.transform, element.Placement);
            }
        }
    }
}
