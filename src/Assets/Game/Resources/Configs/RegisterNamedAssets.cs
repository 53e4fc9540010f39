/*
 * Init registers each element's lazily loaded asset in NamedAssetStorage under the element's name,
 * in array order.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

[CreateAssetMenu(menuName = "Game/RegisterNamedAssets")]
public sealed class RegisterNamedAssets : BundleInitAsset
{
    [SingleLine]
    public Element[] Elements = EmptyArray<Element>.Value;

    public override void Init()
    {
        foreach(Element element in Elements)
            NamedAssetStorage.SetAsset(element.Name, element.Asset);
    }

    [Serializable] public struct Element
    {
        [NotNull]
        public string Name;
        /// <summary>
        /// FormerlySerializedAs lets data saved under the old field names Prefab or ScreenPrefab
        /// load into Asset.
        /// </summary>
        [NotNull]
        [FormerlySerializedAs("Prefab"), FormerlySerializedAs("ScreenPrefab")]
        public LazyLoadReference<UnityEngine.Object> Asset;
    }
}
