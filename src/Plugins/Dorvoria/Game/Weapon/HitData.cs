using System;
using UnityEngine;

public struct HitData
{
    /// <summary>
    /// The tool user - the hit originator. May be null if weapon does not belong to
    /// player or user has destroyed/unequipped the tool.
    /// </summary>
    public ToolUser Source;

    /// <summary>
    /// The weapon that produced hit. Not null.
    /// </summary>
    public Weapon Weapon;

    /// <summary>
    /// The stats for the hit (combination of user and weapon stats)
    /// </summary>
    public HitStats Stats;

    /// <summary>
    /// The incremental index of the hit. Not to be confused with the pellet index.
    /// </summary>
    public int HitIndex;

    /// <summary>
    /// The game object that washit. This is actually much deeper collider
    /// that contains health target component.
    /// </summary>
    public GameObject Root;

    /// <summary>
    /// The collider that was hit. Not null if any hit was possible
    /// </summary>
    public Component Collider;

    /// <summary>
    /// The game object of the collider hit.
    /// </summary>
    public GameObject ColliderObject => Collider ? Collider.gameObject : null;

    /// <summary>
    /// The world space position of hit.
    /// </summary>
    public Vector3 Position;

    /// <summary>
    /// The shot direction
    /// </summary>
    public Vector3 Direction;

    /// <summary>
    /// The impact normal.
    /// </summary>
    public Vector3 Normal;

    /// <summary>
    /// The distance shot travelled till it hit.
    /// </summary>
    public float Distance;

    /// <summary>
    /// Barycentric coordinates of the hit.
    /// See: RaycastHit.BarycentricCoordinates
    /// </summary>
    public Vector3 Barycentric;

    /// <summary>
    /// Hit flags, contains contexts of the hit.
    /// </summary>
    public HitFlags Flags;

    /// <summary>
    /// Creates new
    /// </summary>
    public HitData(ToolUser source, Weapon weapon, in HitStats stats, in Contact contact, Vector3 direction, float distance, int hitIndex = 0)
    {
        Source = source;
        Weapon = weapon;
        Barycentric = contact.Barycentric;
        Collider = contact.Collider;
        Direction = direction;
        Normal = contact.Normal;
        Position = contact.Position;
        Distance = distance;
        HitIndex = hitIndex;
        Stats = stats;
        Flags = HitFlags.DirectHit;
        Root = GetHitRoot(contact.Collider);
    }

    /// <summary>
    /// Creates new hit data.
    /// </summary>
    public HitData(ToolUser source, Weapon weapon, Component collider, in Vector3 position, in Vector3 normal,
        in Vector3 direction, float distance, in HitStats stats, int hitIndex = 0, in Vector3 barycentric = default)
    {
        Source = source;
        Weapon = weapon;
        Barycentric = barycentric;
        Collider = collider;
        Direction = direction;
        Normal = normal;
        Position = position;
        Distance = distance;
        HitIndex = hitIndex;
        Stats = stats;
        Flags = HitFlags.DirectHit;
        Root = GetHitRoot(collider);
    }

    /// <summary>
    ///     Creates new hit data based on given Unity hit data.
    /// </summary>
    public HitData(ToolUser source, Weapon weapon, in RaycastHit hit, in Vector3 direction, in HitStats stats, int hitIndex = 0, GameObject root = null)
    {
        Source = source;
        Weapon = weapon;
        Barycentric = hit.barycentricCoordinate;
        Collider = hit.collider;
        Direction = direction;
        Normal = hit.normal;
        Position = hit.point;
        HitIndex = hitIndex;
        Stats = stats;
        Distance = hit.distance;
        Flags = HitFlags.DirectHit;
        Root = root != null ? root : GetHitRoot(hit.collider);
    }

    /// <summary>
    /// Gets the game object that contains health target.
    /// </summary>
    public static GameObject GetHitRoot(Component collider)
    {
        return collider ? ((Component)collider.GetComponentInParent<IHitTarget>(true)).GetGameObject() : null;
    }
}
