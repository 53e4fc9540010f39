/*
 * Turns look deltas, scaled by the global look sensitivity, into rotations in one of three ways.
 * The first applies yaw only to one camera. The second applies yaw and pitch together on one
 * transform through AzimuthElevation, within pitch limits. The third applies yaw to a body and
 * pitch to a child pivot.
 */
using UnityEngine;

[System.Serializable]
public class PlayerMouseLook {
    public bool ClampVerticalRotation = true;
    public float MinimumX = -90F;
    public float MaximumX = 90F;

    public void LookRotation(float deltaYaw, Transform camera) {
        deltaYaw *= DevSettings.Instance.LookSensitivity;
        Vector3 eulerRotation = camera.localRotation.eulerAngles;
        eulerRotation.y += deltaYaw;
        Quaternion rotation = Quaternion.Euler(eulerRotation);

        camera.localRotation = rotation;
    }

    public void LookRotation(float deltaYaw, float deltaPitch, Transform camera) {
        deltaYaw *= DevSettings.Instance.LookSensitivity;
        deltaPitch *= DevSettings.Instance.LookSensitivity;

        Quaternion rotation = camera.rotation;
        // Each limit is pulled in by 0.0001 degrees, so with the defaults pitch stays just short
        // of exactly -90 or 90.
        AzimuthElevation.Add(ref rotation, deltaYaw * Mathf.Deg2Rad, deltaPitch * Mathf.Deg2Rad, (MinimumX + 0.0001f) * Mathf.Deg2Rad, (MaximumX - 0.0001f) * Mathf.Deg2Rad);

        camera.rotation = rotation;
    }

    public void LookRotation(float deltaYaw, float deltaPitch, Transform yawTarget, Transform pitchTarget) {
        deltaYaw *= DevSettings.Instance.LookSensitivity;
        deltaPitch *= DevSettings.Instance.LookSensitivity;

        // Rebuilds the yaw from the right vector crossed with world up, which drops any tilt
        // before the delta is added.
        Quaternion rotation = Quaternion.LookRotation(Vector3.Cross(yawTarget.right, Vector3.up), Vector3.up) * Quaternion.Euler(0, deltaYaw, 0);
        yawTarget.rotation = rotation;

        // The delta is negated because a positive rotation about X tilts the view down in Unity,
        // so positive input looks up.
        Quaternion localRotation = pitchTarget.localRotation * Quaternion.Euler(-deltaPitch, 0, 0);
        if (ClampVerticalRotation) {
            localRotation = localRotation.ClampAngleX(MinimumX, MaximumX);
        }
        pitchTarget.localRotation = localRotation;
    }
}
