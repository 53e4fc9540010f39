/*
 * Moves the continuous hit effect onto the saw's axis from front to center. The hit point is first
 * flattened to the height of the front. Its distance from the front is then laid along that axis,
 * forward or backward depending on which side of the front the hit lies.
 */
using UnityEngine;

public class CircularSawHitEffect : ContinuousHitEffects
{
    [SerializeField]
    Transform m_transformSawFront;

    [SerializeField]
    Transform m_transformSawCenter;


    protected override bool HitTest(out HitData hit)
    {
        var weaponReceiver = Weapon.Receiver;
        var loadedAmmo = Weapon.Reloader.LoadedAmmo;
        if (weaponReceiver.HitTest(loadedAmmo, out hit))
        {
            Vector3 adjustedHitPoint = new Vector3(hit.Position.x, m_transformSawFront.position.y, hit.Position.z);
            Vector3 direction = (m_transformSawCenter.position - m_transformSawFront.position).normalized;
            float distance = Vector3.Distance(m_transformSawFront.position, adjustedHitPoint);
            hit.Position = CalculateFinalHitPoint(adjustedHitPoint, direction, distance);

            return true;
        }

        return false;
    }

    Vector3 CalculateFinalHitPoint(Vector3 adjustedHitPoint, Vector3 direction, float distance)
    {
        float dotProduct = Vector3.Dot(direction, (adjustedHitPoint - m_transformSawFront.position));

        // The sign of the dot product picks the direction, so a hit behind the front lands on the
        // opposite side. A dot of exactly 0 gives a sign of 1.
        return m_transformSawFront.position + (direction * distance) * Mathf.Sign(dotProduct);
    }
}
