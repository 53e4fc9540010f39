using UnityEngine;

/// <summary>
/// IK weighting data from tools
/// </summary>
public class ToolAnimationIK : MonoBehaviour
{
    public float LeftHandIK = 1f;
    public float RightHandIK = 1f;
}
