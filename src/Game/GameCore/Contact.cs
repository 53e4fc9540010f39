/*
 * Holds one contact point: its position and normal, the object and collider that were hit, and the
 * barycentric coordinates. It is built either from raw values or from a physics raycast hit.
 */
using UnityEngine;

public struct Contact
{
    public GameObject GameObject;
    public Collider Collider;
    public Vector3 Position;
    public Vector3 Normal;
    public Vector3 Barycentric;

    /// <summary>
    /// This is a contact with only a point and a normal; the object, the collider and the
    /// barycentric coordinates stay empty.
    /// </summary>
    public Contact(Vector3 position, Vector3 normal)
    {
        GameObject = null;
        Collider = null;
        Position = position;
        Normal = normal;
        Barycentric = default;
    }

    public Contact(in RaycastHit hit)
    {
        Barycentric = hit.barycentricCoordinate;
        Collider = hit.collider;
        Normal = hit.normal;
        Position = hit.point;
        // A hit without a collider gives a null GameObject.
        GameObject = hit.collider != null ? hit.collider.gameObject : null;
    }

    public Contact(GameObject gameObject, Collider collider, Vector3 position, Vector3 normal, Vector3 barycentric = default)
    {
        GameObject = gameObject;
        Collider = collider;
        Position = position;
        Normal = normal;
        Barycentric = barycentric;
    }
}
