/*
 * Data component for spider surfacing animation; its normalized time starts at -1.
 */
using UnityEngine;

public class DataSpiderSurface : DataComponent
{
    public SpiderAnimationType AnimationType;

    public bool Surfaced;

    public bool IsPeriscopeAnimationRunning;

    public float NormalizedTime = -1f;
}
