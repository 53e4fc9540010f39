/*
 * Bends a chain of corridor bones from this wagon's rear to a target point and direction, such as
 * the next wagon's front coupler, along a quadratic Bezier. PrepareCurve fills a static sample
 * list, shared by all instances, in which each point's w holds the length of the segment ending
 * there, and returns the total length. UpdateCorridor then walks the first-child chain, placing
 * bones at even distances along the curve and snapping the remaining ones to the target. The gizmo
 * samples and draws the same curve, overwriting the shared list.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Adjusts bones of the wagon corridor mesh between coupler and rear coupler hitch.
/// </summary>
public class WagonCorridor : MonoBehaviour
{
    [NotNull, SerializeField] private Transform m_rootBone;

    /// <summary>
    /// With the default 5, bones 1 to 3 follow the curve and bone 4 and any deeper bones sit on the
    /// target.
    /// </summary>
    [SerializeField] private int m_boneCount = 5;
    
    private float EstimateDeltaT(float stepDistance, float totalDistance, float currentTangentLength, float bezierStrength)
    {
        return stepDistance / Mathf.Lerp(Mathf.Lerp(totalDistance, currentTangentLength, 0.66f), currentTangentLength, bezierStrength);
    }

    public void UpdateCorridorDisconnected()
    {
        // The disconnected pose aims 4 units behind the corridor with zero strengths, giving a
        // straight, unrotated run.
        UpdateCorridor(transform.position - transform.forward * 4f, transform.forward, 0f, 0f);
    }

    public void UpdateCorridor(Transform frontCoupler, float bezierStrength, float bezierRotStrength)
    {
        UpdateCorridor(frontCoupler.position, frontCoupler.forward, bezierStrength, bezierRotStrength);
    }

    public void UpdateCorridor(Vector3 pos, Vector3 dir, float bezierStrength, float bezierRotStrength)
    {
        // The walk starts at the root's first child; the root bone itself is never moved.
        var bone = m_rootBone.childCount > 0 ? m_rootBone.GetChild(0) : null;
        
        // calculate curve points and total dist
        Transform boneCache = bone;
        int boneCount = m_boneCount - 1;

        // prepare rotations
        Quaternion rotTail = Quaternion.LookRotation(-transform.forward, VectorExtensions.Orthonormalize(Vector3.up, -transform.forward));
        Quaternion rotFront = Quaternion.LookRotation(-dir, VectorExtensions.Orthonormalize(Vector3.up, -dir));

        // sample
        float totalDist = PrepareCurve(transform, pos, dir, bezierStrength, m_tmpCurve);

        // prepare for sampling corridor mesh
        boneCache = bone;
        int boneIdx = 1;
        int curveIdx = 0;
        float currentDist = 0f;
        // Starts at the corridor origin, which is the curve's start point.
        Vector4 prevStep = new Vector4(transform.position.x, transform.position.y, transform.position.z, 0f);
        while (boneCache != null)
        {
            Vector3 finalPosition;
            Quaternion finalRotation;

            // sample sample matrix
            if (boneIdx < boneCount)
            {
                // Example: totalDist 8 and boneCount 4 put bones 1, 2 and 3 at distances 2, 4 and
                // 6.
                float distance = totalDist / boneCount * boneIdx;
                Vector4 currStep = m_tmpCurve[curveIdx];
                // Moves along the samples until the segment that contains the wanted distance is
                // reached.
                while (currentDist + currStep.w < distance)
                {
                    currentDist += currStep.w;
                    curveIdx++;
                    prevStep = currStep;
                    currStep = m_tmpCurve[curveIdx];
                }

                Vector3 prev = new Vector3(prevStep.x, prevStep.y, prevStep.z);
                Vector3 curr = new Vector3(currStep.x, currStep.y, currStep.z);

                finalPosition = Vector3.Lerp(prev, curr, Mathf.InverseLerp(currentDist, (currentDist + currStep.w), distance));
                Vector3 forward = (curr - prev).normalized;
                // Twist blends from tail to front by the share of the length reached at the
                // segment's end, then moves toward the segment direction by bezierRotStrength (0
                // ignores the curve, 1 follows it).
                finalRotation = Quaternion.Slerp(rotTail, rotFront, Mathf.InverseLerp(0f, totalDist, currentDist + currStep.w));
                finalRotation = Quaternion.Lerp(finalRotation, Quaternion.LookRotation(forward, VectorExtensions.Orthonormalize(Vector3.up, forward)), bezierRotStrength);
            }
            else
            {
                finalPosition = pos;
                finalRotation = rotFront;
            }

            // apply to bone
            finalRotation = finalRotation * Quaternion.Inverse(rotTail) * m_rootBone.rotation;
            boneCache.transform.SetPositionAndRotation(finalPosition, finalRotation);

            // next in hierarchy
            boneCache = boneCache.childCount > 0 ? boneCache.GetChild(0) : null;
            boneIdx++;
        }
    }

    private static List<Vector4> m_tmpCurve = new List<Vector4>(16);
    private static float PrepareCurve(Transform transform, Vector3 pos, Vector3 dir, float bezierStrength, List<Vector4> curve)
    {
        // Tangent length grows with the gap; a strength of 0 collapses the control point to the
        // midpoint, giving a straight line.
        float length = bezierStrength * Vector3.Distance(transform.position, pos);

        // target corridor bones
        Vector3 from = transform.position;
        Vector3 fromTngt = from - transform.forward * length;
        Vector3 to = pos + dir * length;
        Vector3 toTngt = pos;

        // The control point is the midpoint between a point behind this wagon and a point ahead of
        // the target, and the curve ends at pos.
        Vector3 bezierC1 = (fromTngt + to) * 0.5f;

        // sample bones around bezier curve
        curve.Clear();
        float totalDist = Spline.SubdivideBezier(ref from, ref bezierC1, ref toTngt, 4, curve);
        return totalDist;
    }

    void OnDrawGizmosSelected()
    {
        // Defaults match the disconnected pose, with a preview strength of 0.45.
        var pos = transform.position - transform.forward * 4f;
        var dir = transform.forward;
        float bezierStrength = 0.45f;
        var wagon = GetComponentInParent<Wagon>();
        TrainWagons wagons;
        // Finds this wagon in the parent's list and, if the next wagon has a front coupler,
        // previews the connected curve; the last wagon has no next one, so the loop stops before
        // it.
        if (wagon != null && wagon.transform.parent.TryGetComponentSafe(out wagons))
        {
            for (int i = 0; i < wagons.WagonCount - 1; i++)
            {
                if (wagons[i].Wagon != wagon)
                    continue;
                
                WagonData nextWagon = wagons[i + 1];
                if (nextWagon.FrontCoupler != null)
                {
                    bezierStrength = wagons.CorridorPositionBezierStrength;
                    pos = nextWagon.FrontCoupler.transform.position;
                    dir = nextWagon.FrontCoupler.transform.forward;
                    break;
                }
            }
        }
        
        // sample
        PrepareCurve(transform, pos, dir, bezierStrength, m_tmpCurve);

        // draw each curve segment
        Vector4 prevStep = new Vector4(transform.position.x, transform.position.y, transform.position.z, 0);
        for (int i = 0; i < m_tmpCurve.Count; i++)
        {
            Vector4 currStep = m_tmpCurve[i];
            
            Vector3 curr = new Vector3(currStep.x, currStep.y, currStep.z);

            // Alternating colours make each sample segment visible.
            Gizmos.color = i % 2 == 0 ? Color.red : Color.yellow;
            Gizmos.DrawLine(prevStep, curr);
            
            prevStep = curr;
        }
    }
}
