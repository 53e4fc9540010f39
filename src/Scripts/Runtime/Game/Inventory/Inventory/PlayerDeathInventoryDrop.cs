/*
 * Drops the player's whole inventory as loot when the full-death event arrives. The drop spot
 * starts at the drop transform, or at this object when none is set. It is pushed out of a ring
 * near a landing site unless the player is in an interior zone or inside a drillship they may
 * crew. It is then snapped onto the navmesh or, failing that, onto ground found by a downward
 * sphere cast. The event is bound once in Awake and is only listened to while the component is
 * enabled.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

public class PlayerDeathInventoryDrop : MonoBehaviour
{
    [SerializeField]
    [Tooltip("Required penetration to consider player inside drillship")]
    private float m_requiredPenetration = 0.5f;
    [SerializeField]
    [Tooltip("Height of second check point to determine whether player is inside drillship")]
    private float m_checkPointHeight = 1.5f;
    [NotNull] [SerializeField] private GameObjectEvents m_events;
    [NotNull] [SerializeField] private Inventory m_inventory;
    [NotNull] [SerializeField] private Collider m_playerCollider;
    [NotNull] [SerializeField] private LootInventory m_lootPrefab;
    [SerializeField] private Transform m_dropTransform;
    [NotNull] [SerializeField] private ZoneDetector m_detector;
    /// <summary>
    /// Bound to OnFullDeath in Awake, which runs before the first OnEnable subscribes it.
    /// </summary>
    EventSubscriber<PlayerFullDeathEvent> m_event;
    
    /// <summary>
    /// Static scratch list shared by all instances, borrowed through Temporary() only inside
    /// IsInside so train zone lookups avoid a fresh allocation.
    /// </summary>
    private static List<InteriorZone> m_tmpZones = new List<InteriorZone>(16);

    public Inventory Inventory => m_inventory;
    public LootInventory LootPrefab => m_lootPrefab;
    public Transform DropTransform => m_dropTransform;

    void Awake()
    {
        m_event.Init(m_events, OnFullDeath);
    }

    private void OnEnable()
    {
        m_event.Subscribe();
    }
        
    private void OnDisable()
    {
        m_event.Unsubscribe();
    }

    void OnFullDeath(PlayerFullDeathEvent eventArgs)
    {
        m_inventory.Drop(m_lootPrefab, FindDropSpot());
    }

    public QTransform FindDropSpot()
    {
        // Only Position is replaced below; the rotation of the chosen transform is kept for the
        // drop.
        QTransform result = m_dropTransform != null ? m_dropTransform : transform;

        result.Position = FindSafeDropPoint(m_playerCollider, m_detector.PrimaryZone, result.Position, m_requiredPenetration, m_checkPointHeight);

        return result;
    }

    public static Vector3 FindSafeDropPoint(Collider player, Zone zone, Vector3 position, float requiredPenetration, float checkPointHeight)
    {
        int islandLevel = Island.Current.Levels.GetIslandLevel(zone);

        // The site lookup uses only the XZ position, restricted to the zone's island level and a
        // radius of 100.
        var landingSite = LandingSite.Find(position.GetXZ(), islandLevel, 100f);

        Vector3 checkPoint = position + Vector3.up * checkPointHeight;

        if(landingSite != null && !IsInInterior(zone) && !IsInsidePlayerDrillship(player, position, checkPoint, landingSite, requiredPenetration))
        {
            // The band runs from 22 to 47 around a centre 35 units along the site's right axis,
            // and a point inside it moves to its nearer edge. At XZ distance 30 (below the
            // midpoint 34.5), shift is 30 - 22 = 8 toward the centre, ending at 22. At 40, shift
            // is 40 - 47 = -7 away from it, ending at 47.
            Vector3 ringCenter = landingSite.transform.position + landingSite.transform.right * 35f;
            float distance = Vector3.Distance(position, ringCenter);
            if (distance > 22f && distance < 47f)
            {
                Vector2 toCenter = ringCenter.GetXZ() - position.GetXZ();
                float magnitude = toCenter.magnitude;
                if (magnitude > 22f)
                {
                    float f = 34.5f;
                    float shift = ((magnitude > f) ? (magnitude - 47f) : (magnitude - 22f));
                    Vector2 offset = toCenter.normalized * shift;
                    position.x += offset.x;
                    // The position is raised by 5 so the later navmesh sample or ground cast can
                    // find the surface from above.
                    position.y += 5f;
                    position.z += offset.y;
                }
            }
        }
        

        // Exclude ordinary hits and interactibles. 
        LayerMask raycastMask = Layers.MaskToolRaycast & ~Layers.GetMask(Layers.RaycastHit);

        // Searches within 10 units for agent type 0 over all areas.
        if (NavMesh.SamplePosition(position, out var hit, 10f, new NavMeshQueryFilter { agentTypeID = NavMesh.GetSettingsByIndex(0).agentTypeID, areaMask = -1 }))
        {
            position = hit.position;
        }
        // Fallback in case there is no navmesh i.e. in the mines. Shoot ray and hope to hit ground
        else if (Physics.SphereCast(position + Vector3.up * 1f, 1f, Vector3.down, out var hitInfo, 100f, raycastMask, QueryTriggerInteraction.Ignore))
        {
            position = hitInfo.point;
        }
        return position;
    }

    private static bool IsInInterior(Zone zone)
    {
        // A missing zone counts as outside.
        return zone != null && zone.LayerMask.Contains(Layers.InteriorZone);
    }

    private static bool IsInsidePlayerDrillship(Collider player, Vector3 position, Vector3 secondPosition, LandingSite closestSite, float requiredPenetration)
    {
        // The site must have a train whose crew lets this player use it; otherwise the drillship
        // test is skipped entirely.
        return closestSite.Train != null && 
               closestSite.Train.Wagons.Crew.CanUse(player.gameObject) && 
               IsInside(player, closestSite.Train, position, secondPosition, requiredPenetration);
    }

    private static bool IsInside(Collider player, Train train, Vector3 position, Vector3 secondPosition, float requiredPenetration)
    {
        using (m_tmpZones.Temporary())
        {
            train.GetComponentsInChildren(m_tmpZones);
            // The drop point and the raised check point must each lie in some interior zone of the
            // train, and penetration must strictly exceed the threshold.
            if (IsInside(position, m_tmpZones) && IsInside(secondPosition, m_tmpZones))
            {
                if (CalculatePenetration(player, m_tmpZones) > requiredPenetration)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Measured at the collider's current transform rather than the drop position, and yields the
    /// largest overlap, or 0 when no zone overlaps.
    /// </summary>
    private static float CalculatePenetration(Collider player, List<InteriorZone> m_tmpZones)
    {
        float result = 0f;
        foreach (var zone in m_tmpZones)
        {
            if (zone.ComputePenetration(player, player.transform.position, player.transform.rotation, out _, out float penetration))
            {
                if (penetration > result)
                {
                    result = penetration;
                }
            }
        }

        return result;
    }

    private static bool IsInside(Vector3 position, List<InteriorZone> m_tmpZones)
    {
        foreach (var zone in m_tmpZones)
        {
            if (zone.Contains(position))
            {
                return true;
            }
        }

        return false;
    }
}
