/*
 * Solves two-bone inverse kinematics on an animation stream. First it blends the offset target
 * with the current tip pose by the position and rotation weights. It then bends the middle joint
 * so the root-to-tip distance matches the root-to-target distance, and swings the root so the
 * chain points at the target. An optional hint then turns the chain about the root-to-tip line,
 * and the tip finally takes the blended target rotation. TriangleAngle turns the three side
 * lengths into the middle-joint angle.
 */
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Animations.Rigging;

public static class AnimationRuntimeUtilsExtension
{
    private const float k_SqrEpsilon = 1e-08f;

    // Copy of AnimationRuntimeUtils.SolveTwoBoneIK, but changed bending axis calculation if offsets are used
    public static void SolveTwoBoneIK(AnimationStream stream, ReadWriteTransformHandle root, ReadWriteTransformHandle mid, ReadWriteTransformHandle tip, ReadOnlyTransformHandle hint, Vector3 targetPosition, Quaternion targetRotation, float posWeight, float rotWeight, float hintWeight, AffineTransform targetOffset)
    {
        Vector3 rootPos = root.GetPosition(stream);
        Vector3 midPos = mid.GetPosition(stream);
        Vector3 tipPos = tip.GetPosition(stream);
        // A posWeight of 0 keeps the tip where it is, and 1 uses the full offset target position.
        Vector3 targetPos = Vector3.Lerp(tipPos, targetPosition + targetOffset.translation, posWeight);
        Quaternion targetRot = Quaternion.Lerp(tip.GetRotation(stream), targetRotation * targetOffset.rotation, rotWeight);
        bool hasHint = hint.IsValid(stream) && hintWeight > 0f;
        Vector3 rootToMid = midPos - rootPos;
        Vector3 midToTip = tipPos - midPos;
        Vector3 rootToTip = tipPos - rootPos;
        Vector3 rootToTarget = targetPos - rootPos;
        float rootToMidLength = rootToMid.magnitude;
        float midToTipLength = midToTip.magnitude;
        float rootToTipLength = rootToTip.magnitude;
        float rootToTargetLength = rootToTarget.magnitude;
        // oldAngle is the current angle at the middle joint, opposite the root-to-tip side;
        // newAngle is the angle that joint needs for the tip to sit at the target's distance.
        float oldAngle = TriangleAngle(rootToTipLength, rootToMidLength, midToTipLength);
        float newAngle = TriangleAngle(rootToTargetLength, rootToMidLength, midToTipLength);
        Vector3 axis = Vector3.Cross(rootToMid, midToTip);
        // When the two bones are nearly collinear their cross product cannot give a bend plane, so
        // the axis falls back to the hint, then the target direction, then world up.
        if (axis.sqrMagnitude < k_SqrEpsilon)
        {
            axis = (hasHint ? Vector3.Cross(hint.GetPosition(stream) - rootPos, midToTip) : Vector3.zero);
            if (axis.sqrMagnitude < k_SqrEpsilon)
            {
                axis = Vector3.Cross(rootToTarget, midToTip);
            }

            if (axis.sqrMagnitude < k_SqrEpsilon)
            {
                axis = Vector3.up;
            }
        }

        axis = Vector3.Normalize(axis);
        // The middle joint turns by oldAngle - newAngle about the bend axis, and the quaternion
        // takes half of that angle. For example, going from 120° to 90° turns 30°, built with sin
        // and cos of 15°.
        float halfAngle = 0.5f * (oldAngle - newAngle);
        float sin = Mathf.Sin(halfAngle);
        float cos = Mathf.Cos(halfAngle);
        Quaternion midRotation = new Quaternion(axis.x * sin, axis.y * sin, axis.z * sin, cos);
        mid.SetRotation(stream, midRotation * mid.GetRotation(stream));
        // The middle rotation has moved the tip, so its position is read again before the root is
        // aimed.
        rootToTip = tip.GetPosition(stream) - rootPos;
        root.SetRotation(stream, QuaternionExt.FromToRotation(rootToTip, rootToTarget) * root.GetRotation(stream));
        if (hasHint)
        {
            float rootToTipSqrLength = rootToTip.sqrMagnitude;
            // A zero-length root-to-tip vector would make the division below by its length
            // invalid.
            if (rootToTipSqrLength > 0f)
            {
                midPos = mid.GetPosition(stream);
                Vector3 newTipPos = tip.GetPosition(stream);
                rootToMid = midPos - rootPos;
                rootToTip = newTipPos - rootPos;
                Vector3 tipDirection = rootToTip / Mathf.Sqrt(rootToTipSqrLength);
                Vector3 rootToHint = hint.GetPosition(stream) - rootPos;
                // Both points are projected onto the plane perpendicular to the root-to-tip line,
                // so a rotation between them turns the bend toward the hint without moving the tip
                // off that line.
                Vector3 midProjected = rootToMid - tipDirection * Vector3.Dot(rootToMid, tipDirection);
                Vector3 hintProjected = rootToHint - tipDirection * Vector3.Dot(rootToHint, tipDirection);
                float maxLength = rootToMidLength + midToTipLength;
                // The hint is skipped when the middle joint lies almost on the root-to-tip line.
                // The threshold is about 3.2% of the chain length (sqrt 0.001), so a chain of
                // length 1 needs the middle joint more than about 0.032 off the line.
                if (midProjected.sqrMagnitude > maxLength * maxLength * 0.001f && hintProjected.sqrMagnitude > 0f)
                {
                    Quaternion rotation = QuaternionExt.FromToRotation(midProjected, hintProjected);
                    // Scaling the vector part by hintWeight and renormalizing moves the rotation
                    // toward identity, giving a partial turn for weights below 1.
                    rotation.x *= hintWeight;
                    rotation.y *= hintWeight;
                    rotation.z *= hintWeight;
                    rotation = QuaternionExt.NormalizeSafe(rotation);
                    root.SetRotation(stream, rotation * root.GetRotation(stream));
                }
            }
        }

        // The tip rotation is set last, so the root and middle rotations made above do not change
        // it afterwards.
        tip.SetRotation(stream, targetRot);
    }

    // Calculates an angle for a triangle from its sidelengths
    private static float TriangleAngle(float aLen, float aLen1, float aLen2)
    {
        // Uses the law of cosines for the angle between sides aLen1 and aLen2, opposite aLen.
        // Sides 1 and 1 with aLen 1.414 give cos 0, which is 90°. With aLen 2 the result is cos
        // -1, which is 180°. The clamp keeps a target beyond reach at a fully straight angle
        // instead of a NaN.
        return Mathf.Acos(Mathf.Clamp(((aLen1 * aLen1 + aLen2 * aLen2 - aLen * aLen) / (aLen1 * aLen2) / 2.0f), -1.0f, 1.0f));
    }
}
