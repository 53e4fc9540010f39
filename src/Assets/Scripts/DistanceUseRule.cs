/*
 * Use rule passing users within Distance of Target, or of this transform when Target is unset,
 * comparing squared lengths.
 */
using UnityEngine;

public class DistanceUseRule : UseRule
{
    [Tooltip("Transform from which is the distance calculated, when null object transform is used")]
    public Transform Target;
    
    public float Distance = 5.0f;
    
    public override bool Test(GameObject user)
    {
        return Vector3.SqrMagnitude((Target? Target: transform).position - user.transform.position) <= Distance * Distance;
    }
}
