/*
 * Holds a streaming asset reference for a loading screen background and displays its GUID.
 */
using UnityEngine;

public class LoadingScreenBackground : MonoBehaviour
{
    public StreamingAssetReference StreamingAsset;

    [Display]
    public GUID AssetGUID => StreamingAsset.Guid;
}
