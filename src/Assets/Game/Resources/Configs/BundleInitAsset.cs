/*
 * Base for assets that need a setup call; each subclass does its registration work in Init.
 */
using UnityEngine;

public abstract class BundleInitAsset : ScriptableObject
{
    public abstract void Init();
}
