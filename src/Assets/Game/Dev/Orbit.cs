/*
 * Moves the object around the vertical axis through OrbitCenter at a constant linear speed,
 * keeping radius and height, and turns it by the same angle so its facing follows the orbit.
 */
using UnityEngine;

public class Orbit : MonoBehaviour
{
    public Transform OrbitCenter;
    [Tooltip("Speed in m/s")]
    public float Speed;

    private void FixedUpdate()
    {
        Vector3 r = transform.position - OrbitCenter.position;
        float radius = r.magnitude;
        // Angular speed is linear speed divided by radius; for example, 2 m/s at a radius of 4
        // gives 0.5 rad/s.
        float omega = Speed / radius;
        float angle = omega * Time.fixedDeltaTime;

        Quaternion tangentRot = Quaternion.LookRotation(r.normalized, Vector3.up);
        var qa = Quaternion.AngleAxis(angle * Mathf.Rad2Deg, Vector3.up);
        tangentRot = qa * tangentRot;
        
        transform.position = OrbitCenter.position + (tangentRot.GetForward() * radius);
        transform.rotation = qa * transform.rotation;
    }
}
