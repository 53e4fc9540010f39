using UnityEngine;

// Do not rename, the class name is part of file format
internal sealed class CommonBundleBaseConfig : ScriptableObject
{
    public Object[] Assets = EmptyArray<Object>.Value;

    public void Init()
    {
        for(int i = 0; i < Assets.Length; ++i)
        {
            Object asset = Assets[i];
            if(asset != null)
                GlobalConfig.SetConfig(asset);
            else
                Debug.LogError($"Null asset in {nameof(CommonBundleBaseConfig)} '{name}' at index {i}");
        }
    }
}
