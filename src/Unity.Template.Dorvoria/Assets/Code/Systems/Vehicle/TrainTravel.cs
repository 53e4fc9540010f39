using Rock.Collections;
using StateMachine = Rock.StateMachine<TrainTravel>;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Assertions;
using Rock.Physics;
using Object = UnityEngine.Object;

public class TrainTravel : MonoBehaviour
{
    [SerializeField, NotNull]
    private Train m_train = null;
    [SerializeField, NotNull]
    private TrainUpgrades m_upgrades = null;
    [SerializeField, NotNull]
    private DrillshipTemperature m_temperature = null;
    [SerializeField, NavMeshAreaMask]
    private int m_alwaysPassableMask = 0;
    [SerializeField]
    private float m_defaultTemperature = 20.0f;
    [SerializeField, NotNull]
    private NavMeshAgent m_agent = null;
    [SerializeField]
    private float m_angularSpeed = 160.0f;
    [SerializeField]
    private float m_acceleration = 150.0f;

    private Vector2 m_target;
    private int m_areaMask;
    private bool m_targetDirty;
    private NavMeshPath m_path;
    private CellMaterial m_lastMaterial = null;

    public Vector2 Target => m_target;
    public int AlwaysPassableAreaMask => m_alwaysPassableMask;
#if PLAY_INFO
    [DisplayPlay]
#endif
    public float TravelSpeed => m_upgrades.Tracks.UndergroundMovementSpeed * DevSettings.Instance.UndergroundSpeed;
#if PLAY_INFO
    [DisplayPlay]
#endif
    public CellMaterial LastMaterial => m_lastMaterial;

#if PLAY_INFO
    [DisplayPlay]
#endif
    public float AgentSpeed => m_agent.speed;

#if PLAY_INFO
    [DisplayPlay]
#endif
    public float Depth => Island.Current.Levels.Levels[m_train.TravelLevel].transform.position.y;
#if PLAY_INFO
    [DisplayPlay]
#endif
    public bool IsOnNavMesh => m_agent.isOnNavMesh;
#if PLAY_INFO
    [DisplayPlay]
#endif
    public bool PathPending => m_agent.pathPending;
#if PLAY_INFO
    [DisplayPlay]
#endif
    public bool HasValidPath => !m_agent.pathPending && m_agent.pathStatus == NavMeshPathStatus.PathComplete;

    public NavMeshQueryFilter NavMeshFilter => new NavMeshQueryFilter()
    {
        agentTypeID = m_agent.agentTypeID,
        areaMask = ~0,
    };

    public int AreaMask
    {
        get
        {
            if (isActiveAndEnabled)
            {
                return m_areaMask;
            }

            return NavMesh.SamplePosition(
                new Vector3(m_train.TravelPosition.x, Depth, m_train.TravelPosition.y), out var sample, 1.0f, NavMeshFilter)
                ? sample.mask
                : 0;
        }
    }

#if PLAY_INFO
    [DisplayPlay]
#endif
    public string DebugAreas
    {
        get
        {
            var mask = AreaMask;
            string desc = string.Empty;
            var names = NavMesh.GetAreaNames();
            for (int i = 0; i < names.Length; ++i)
            {
                int bit = 1 << NavMesh.GetAreaFromName(names[i]);
                if ((mask & bit) != 0)
                {
                    if (desc == string.Empty)
                    {
                        desc = names[i];
                    }
                    else
                    {
                        desc += ", " + names[i];
                    }
                }
            }

            return !string.IsNullOrEmpty(desc) ? desc : mask.ToString();
        }
    }

    public float CurrentTrainTemperature => m_temperature.Temperature;

    private void Awake()
    {
        m_path = new NavMeshPath();
    }

    private void OnEnable()
    {
        UpdateMask();
        PlaceOnNavMesh();
        m_target = new Vector2(float.MaxValue, float.MaxValue);
    }

    private void OnDisable()
    {
        m_agent.enabled = false;
    }

    private void Update()
    {
        UpdateMask();
        if (!m_agent.isOnNavMesh)
        {
            PlaceOnNavMesh();
        }

        UpdatePath();
        UpdateTravelMaterial();
        UpdateTemperatureOverride();
    }

    private void UpdateTemperatureOverride()
    {
        if (MapTemperatureOverride.TryGetTemperature(m_agent.transform.position.GetXZ(), m_train.TravelLevel, out var temp))
        {
            m_temperature.EnvironmentTemperature = temp.Temperature;
        }
    }

    private void UpdateTravelMaterial()
    {
        if (!m_agent.isOnNavMesh)
        {
            return;
        }

        if (!(m_agent.hasPath && m_agent.SamplePathPosition(-1, 0.0f, out var sample))
            && !NavMesh.SamplePosition(m_agent.transform.position, out sample, 1.0f, NavMeshFilter))
        {
            return;
        }

        m_lastMaterial = GetMaterial(sample.mask);
        m_areaMask = sample.mask;

        m_temperature.EnvironmentTemperature = m_lastMaterial?.Temperature ?? m_defaultTemperature;
        m_agent.speed = TravelSpeed * (m_lastMaterial?.TravelSpeed ?? 1.0f);
        m_agent.angularSpeed = m_angularSpeed * DevSettings.Instance.UndergroundSpeed;
        m_agent.acceleration = m_acceleration * DevSettings.Instance.UndergroundSpeed;
    }

    private void UpdatePath()
    {
        if (!m_agent.isOnNavMesh || !m_targetDirty)
        {
            return;
        }

        m_targetDirty = false;
        float depth = Island.Current.Levels.Levels[m_train.TravelLevel].transform.position.y;
        if (NavMesh.CalculatePath(m_agent.transform.position, new Vector3(m_target.x, depth, m_target.y), m_agent.areaMask, m_path) &&
            !m_agent.SetPath(m_path))
        {
            // Failed to set path - recalculate path
            m_agent.Warp(m_agent.transform.position);
            m_agent.SetPath(m_path);
        }
    }

    private void PlaceOnNavMesh()
    {
        if (NavMesh.SamplePosition(new Vector3(transform.position.x, Depth, transform.position.z),
            out var hit, m_agent.stoppingDistance * 1.02f, m_agent.areaMask))
        {
            m_areaMask = hit.mask;
            m_agent.transform.position = hit.position;
            m_agent.enabled = true;
            m_agent.Warp(hit.position); // Placing agent directly at the edge gets it in a weird state immediately, forcing it to off mesh
        }
        else
        {
            m_areaMask = 0;
            m_agent.enabled = true;
        }
    }

    public bool HasReachedTarget(Vector2 target)
    {
        var pos = new Vector2(transform.position.x, transform.position.z);
        float radius = m_agent.stoppingDistance * 1.01f;
        if ((pos - target).sqrMagnitude < radius * radius)
        {
            if (m_agent.enabled && m_agent.isOnNavMesh)
            {
                return m_agent.velocity.sqrMagnitude == 0;  // Velocity won't be 0 while agent is decelerating
            }

            return true;
        }

        return false;
    }

    private void UpdateMask()
    {
        int requiredMask = m_alwaysPassableMask | m_upgrades.PassableMaterialAreaMask;
        if (m_agent.areaMask != requiredMask)
        {
            m_agent.areaMask = requiredMask; // This causes an immediate recalculation of the path
        }
    }

    public bool InArea(int areaMask)
    {
        return (AreaMask & areaMask) != 0;
    }

    public static CellMaterial GetMaterial(int areaMask)
    {
        foreach (var material in RuntimeAssetDatabase.Get<CellMaterial>())
        {
            if ((areaMask & (1 << material.NavMeshArea)) != 0)
            {
                return material;
            }
        }

        return null;
    }

    public int GetAreaMask(int islandLevel, Vector2 worldPosition)
    {
        float depth = Island.Current.Levels.Levels[islandLevel].transform.position.y;
        if (!NavMesh.SamplePosition(new Vector3(worldPosition.x, depth, worldPosition.y), out var hit, 1.0f, NavMeshFilter))
        {
            return 0;
        }

        return hit.mask;
    }

    public void SetTarget(Vector2 target)
    {
        if (m_target != target)
        {
            m_target = target;
            m_targetDirty = true;
        }
    }

    public void PostLoad()
    {
        // NOTE: We try to preempt a bit of the local calcs when loading a game to help alleviate
        // some of the initial hitch and avoid visual anomalies
        if (NavMesh.SamplePosition(new Vector3(m_train.TravelPosition.x, Depth, m_train.TravelPosition.y), out var sampleWpos, 1.0f, NavMeshFilter))
        {
            m_lastMaterial = GetMaterial(sampleWpos.mask);
            m_temperature.EnvironmentTemperature = m_lastMaterial?.Temperature ?? m_defaultTemperature;
        }
    }
}
