/*
 * A landing site that is tracked as an instance and registered as a train target while enabled. It
 * exposes its name, the island level of its cell node, depth and surface-length thresholds, and
 * spawn locations. Static finders return the nearest site by squared distance, optionally limited
 * to an island level or to free sites. FindNext steps cyclically through the tracked instances.
 */
using UnityEngine;
using UnityEngine.Serialization;

using Extensions = UnityEngine.Extensions;

[ExecuteInEditMode]
public class LandingSite : TrackingBehaviour<LandingSite>, ITrainTarget, ILocalizable
{
    public string Name => m_name;

    public LocalizedString NameLocalization { get => m_name; set => m_name = value; }

    public int IslandLevel => m_node.IslandLevel;

    public float MinimumDepth => m_minimumDepth;

    public float MinimumSurfaceLength => m_minimumSurfaceLength;

    public AgentSpawnLocations AgentSpawnLocations => m_agentSpawnLocations;

    [SerializeField]
    [Tooltip("Name of the landing site for player")]
    private LocalizedString m_name = LocalizedString.Empty;

    [NotNull]
    [SerializeField]
    private CellNode m_node;

    [NotNull]
    [SerializeField]
    [ValidateComponents]
    private AgentSpawnLocations m_agentSpawnLocations;

    [NotNull]
    [SerializeField]
    private SceneObjectIdentifier m_id;

    [SerializeField]
    [Tooltip("Minimum required depth of landing site")]
    [FormerlySerializedAs("MinimumDepth")]
    private float m_minimumDepth;

    [SerializeField]
    [Tooltip("Minimum length of the surface path of the curve")]
    [FormerlySerializedAs("MinimumSurfaceLength")]
    private float m_minimumSurfaceLength;

    [Display]
    public Train Train
    {
        get
        {
            //nb: We need to check whether the drillship is on the surface.
            //    Drillship could have come to the surface but we know about it only after at least
            //    one frame (i.e. when Train component is enabled and MonoBehaviour events sent), until then,
            //    drillship is known to be docked at the surface.
            if (m_train != null && m_train.Location == this && m_train.IsOnSurface)
            {
                return m_train;
            }
            return null;
        }
        // The setter stores any train; the getter then filters it by location and surface state.
        set { m_train = value; }
    }

    private Train m_train;

    [Display]
    public CellNode Node => m_node;

    [Display]
    public GUID SceneId => (m_id != null ? m_id.Id : default);

    public Vector2 TravelPosition => transform.position.GetXZ();

    GameObject ITrainTarget.Owner => gameObject;

    [Validate("Some parent game object of this component must contain a CellNode component")]
    private bool ValidateCellNode => GetComponentInParent<CellNode>(true) != null;

    void Awake()
    {
        LocalizationManager.Localize(this);
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        // Added after base.OnEnable and removed before base.OnDisable, so the two registrations
        // nest.
        TrackingHandler<ITrainTarget>.AddInstance(this);
    }

    protected override void OnDisable()
    {
        TrackingHandler<ITrainTarget>.RemoveInstance(this);

        base.OnDisable();
    }

    /// <summary>
    /// Switches the arriving train's cinematic camera to travel mode only when a local player
    /// exists, the crew allows that player, and the camera component is present.
    /// </summary>
    void ITrainTarget.HandleTargetReached(Train train)
    {
        if (Player.Local != null
            && train.TryGetComponent<TrainCrew>(out TrainCrew crew)
            && crew.CanUse(Player.Local)
            && train.TryGetComponent<TrainCinematicCamera>(out TrainCinematicCamera camera))
        {
            camera.ActivateCamera(CinematicCameraMode.Travel);
        }
    }

    /// <summary>
    /// Squared distances avoid a square root. The limit shrinks to the best distance found so far,
    /// and the strict &lt; keeps the first of equally distant sites. Example: maxDistance 10 gives
    /// 100; sites at 49 and 25 leave the one at 25. The default float.MaxValue squares to infinity,
    /// which still means no limit. Returns null if no site on the level is in range.
    /// </summary>
    public static LandingSite Find(Vector2 position, int islandLevel, float maxDistance = float.MaxValue)
    {
        float maxDistSqr = maxDistance * maxDistance;

        LandingSite closestSite = null;

        foreach (var site in Instances)
        {
            if (site.IslandLevel == islandLevel)
            {
                float distSqr = (position - site.TravelPosition).sqrMagnitude;
                if (distSqr < maxDistSqr)
                {
                    maxDistSqr = distSqr;
                    closestSite = site;
                }
            }
        }

        return closestSite;
    }

    /// <summary>
    /// Like Find, but skips any site whose surface train is a different game object; a site holding
    /// this drillship counts as free.
    /// </summary>
    public static LandingSite FindFree(GameObject drillship, Vector2 position, int islandLevel, float maxDistance = float.MaxValue)
    {
        float maxDistSqr = maxDistance * maxDistance;

        LandingSite closestSite = null;

        foreach (var site in Instances)
        {
            if (site.IslandLevel == islandLevel)
            {
                // site is free or occupied by this drillship
                if (site.Train == null || site.Train.gameObject == drillship)
                {
                    float distSqr = (position - site.TravelPosition).sqrMagnitude;
                    if (distSqr < maxDistSqr)
                    {
                        maxDistSqr = distSqr;
                        closestSite = site;
                    }
                }
            }
        }

        return closestSite;
    }

    /// <summary>
    /// Ignores island level and measures full 3D distance to the transform, not the XZ travel
    /// position.
    /// </summary>
    public static LandingSite FindFree(GameObject drillship, Vector3 position, float maxDistance = float.MaxValue)
    {
        float maxDistSqr = maxDistance * maxDistance;

        LandingSite closestSite = null;

        foreach (var site in Instances)
        {
            // site is free or occupied by this drillship
            if (site.Train == null || site.Train.gameObject == drillship)
            {
                float distSqr = (position - site.transform.position).sqrMagnitude;
                if (distSqr < maxDistSqr)
                {
                    maxDistSqr = distSqr;
                    closestSite = site;
                }
            }
        }

        return closestSite;
    }

    /// <summary>
    /// Returns current unchanged for offset 0 or when nothing is tracked. Otherwise the first
    /// MoveNext lands on the first element of Instances.StartWith(current), and each unit of offset
    /// advances once more. A step that finds the sequence exhausted restarts at the first element
    /// of Instances, and that restart counts as the step. Negative offsets do the same over
    /// Instances.Reversed.
    /// </summary>
    public static LandingSite FindNext(LandingSite current, int offset)
    {
        if (offset == 0 || Instances.Count == 0)
        {
            return current;
        }

        if (offset > 0)
        {
            var enumerator = Instances.StartWith(current).GetEnumerator();
            enumerator.MoveNext();

            for (; offset > 0; offset--)
            {
                if (!enumerator.MoveNext())
                {
                    enumerator = Instances.GetEnumerator();
                    enumerator.MoveNext();
                }
            }

            return enumerator.Current;
        }
        else
        {
            var enumerator = Instances.Reversed.StartWith(current).GetEnumerator();
            enumerator.MoveNext();

            for (; offset < 0; offset++)
            {
                if (!enumerator.MoveNext())
                {
                    enumerator = Instances.Reversed.GetEnumerator();
                    enumerator.MoveNext();
                }
            }

            return enumerator.Current;
        }
    }

    void ILocalizable.Localize(LocalizationProcessor handler)
    {
        handler.Process(ref m_name);
    }
}
