/*
 * Each frame, snaps this object to the Target of a CinematicCameraLocation on the parent train's
 * current Location. When there is no train, no such component or no target, it resets to its
 * parent's local origin.
 */
using UnityEngine;

public class TrainCinematicCameraPlacement : MonoBehaviour
{
    Train m_train;

    void Awake()
    {
        m_train = GetComponentInParent<Train>();
    }

    void Update()
    {
        if (m_train != null &&
            m_train.Location.TryGetComponentSafe(out CinematicCameraLocation c) &&
            c.Target != null)
        {
            transform.SetPositionAndRotation(c.Target.position, c.Target.rotation);
        }
        else
        {
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;
        }
    }
}
