/*
 * At bundle init, passes each screen prefab reference and its name to NamedAssetStorage.SetAsset
 * in array order. A repeated name is therefore passed again with the later entry.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Mods/RegisterScreenAsset")]
public sealed class RegisterScreenAsset : BundleInitAsset {

    [System.Serializable]
    public struct Element {
        [NotNull]
        public string Name;
        [NotNull]
        public LazyLoadReference<UiScreen> ScreenPrefab;
    }

    public Element[] Elements = EmptyArray<Element>.Value;

    public override void Init() {
        foreach (var element in Elements) {
            NamedAssetStorage.SetAsset(element.Name, element.ScreenPrefab);
        }
    }
}
