using Unity.Burst;
using Unity.Burst.Intrinsics;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine.Jobs;

/// <summary>
/// Holds updated transforms of <see cref="Target"/>.
/// </summary>
public struct TargetTransform
{
    #region Fields

    /// <summary>
    /// Transformed position.
    /// </summary>
    public float3 Position;

    #endregion

    #region Constructor

    public TargetTransform(TransformAccess transform, float3 localOffset)
    {
        // in case the transform is invalid - due to destroyed behaviour constant
        // validity should be checked by AccessTransform.isValid property
        if (transform.isValid)
        {
            // transform localOffset to world space
            // fast version of: Position = Transform.TransformPoint(LocalOffset);
            Position = math.transform(transform.localToWorldMatrix, localOffset);
        }
        else
        {
            Position = default;
        }
    }

    #endregion
}
