using UnityEngine;
using UnityEngine.UI;

/// <summary>Raw image (a thumbnail, a decal texture) drawn with its corners rounded by the radius, in pixels.</summary>
public class RoundedRawImage : RawImage
{
}
