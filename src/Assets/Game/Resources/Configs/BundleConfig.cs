/*
 * Init hands each listed asset to GlobalConfig.SetConfig in array order. Null entries are skipped
 * and logged with their index so the empty slot can be found.
 */
using UnityEngine;

public class BundleConfig : BundleInitAsset
{
    public Object[] Assets = EmptyArray<Object>.Value;

    public override void Init()
    {
        for(int i = 0; i < Assets.Length; ++i)
        {
            Object asset = Assets[i];
            if(asset != null)
                GlobalConfig.SetConfig(asset);
            else
                Debug.LogError($"Null asset in {nameof(BundleConfig)} '{name}' at index {i}");
        }
    }
}
