/*
 * Drillship objects that, on entering an interior zone, reparent under the zone while keeping
 * their world pose and move a set of GameObjects onto an interior layer, then restore the saved
 * layers and unparent on leaving. The AI variant restarts its Brain after each enter and leave.
 * The backpack variant first clamps its position into the wagon grid's bounds. OnLoad registers
 * ZoneDetector refresh callbacks through OnFixedUpdate and OnUpdate.
 */
using Rock;
using System.Linq;
using UnityEngine;

public class InteriorDrillshipBehaviour : BoardedDrillship
{
    [SerializeField, NotNull, Tooltip("Objects to assign interior layer")]
    private GameObject[] m_interiorLayerObjects = EmptyArray<GameObject>.Value;
    [SerializeField, SingleLayer, Tooltip("Layer assigned to object when it's inside interior")]
    private int m_interiorLayer;

    private int[] m_originalLayers;

    /// <summary>
    /// Fills defaults when the component is reset in the editor: every GameObject that holds a
    /// Collider, inactive ones included, is collected once even if it has several colliders.
    /// </summary>
    private void Reset()
    {
        m_interiorLayer = Layers.AgentInside;

        m_interiorLayerObjects = GetComponentsInChildren<Collider>(true)
            .Select(s => s.gameObject)
            .Distinct()
            .ToArray();
    }

    protected override void OnEnter(InteriorZone interiorZone)
    {
        base.OnEnter(interiorZone);
        transform.SetParent(interiorZone.transform, true);

        // The array is allocated on first entry, sized to the object list, and reused on later
        // entries.
        if (m_originalLayers == null)
        {
            m_originalLayers = new int[m_interiorLayerObjects.Length];
        }

        // Layers are saved before any are overwritten, so OnLeave can put each object back on its
        // own layer.
        for (int i = 0; i < m_interiorLayerObjects.Length; i++)
        {
            m_originalLayers[i] = m_interiorLayerObjects[i].layer;
        }

        for (int i = 0; i < m_interiorLayerObjects.Length; i++)
        {
            m_interiorLayerObjects[i].layer = m_interiorLayer;
        }
    }

    protected override void OnLeave(InteriorZone interiorZone)
    {
        base.OnLeave(interiorZone);

        // The object is unparented, keeping its world pose, only while it is active in the
        // hierarchy.
        if (gameObject.activeInHierarchy)
        {
            transform.SetParent(null, true);
        }

        // If OnLeave runs before any OnEnter, nothing was saved and the layers are left as they
        // are.
        if (m_originalLayers != null)
        {
            for (int i = 0; i < m_interiorLayerObjects.Length; i++)
            {
                m_interiorLayerObjects[i].layer = m_originalLayers[i];
            }
        }
    }

    protected override void OnLoad()
    {
        // Base loading and the zone refresh callbacks happen only when this component is active
        // and enabled.
        if (isActiveAndEnabled)
        {
            base.OnLoad();

            this.OnFixedUpdate(0f, s => s.ZoneDetector.RefreshZones(), false);
            this.OnUpdate(0f, s => s.ZoneDetector.RefreshZones(), false);
        }
    }
}

public class InteriorDrillshipBehaviourAI : InteriorDrillshipBehaviour
{
    protected override void OnEnter(InteriorZone interiorZone)
    {
        base.OnEnter(interiorZone);
        gameObject.TryGetComponentSafe<Brain>().Restart();
    }

    protected override void OnLeave(InteriorZone interiorZone)
    {
        base.OnLeave(interiorZone);
        gameObject.TryGetComponentSafe<Brain>().Restart();
    }
}

public class InteriorDrillshipBehaviourBackpack : InteriorDrillshipBehaviour
{
    [SerializeField]
    private Vector3 m_gridBoundsExpand = Vector3.zero;

    protected override void OnEnter(InteriorZone interiorZone)
    {
        // Expand adds its argument to the size, so each face moves out by m_gridBoundsExpand: size
        // (4,2,4) with expand (1,0,1) becomes (6,2,6), and local point (5,0,0) clamps to (3,0,0).
        var wagon = interiorZone.GetComponentInParent<Wagon>();
        if (wagon != null && wagon.Grid != null)
        {
            var b = wagon.Grid.LocalBounds;
            b.Expand(m_gridBoundsExpand * 2f);

            var localCenter = wagon.Grid.transform.InverseTransformPoint(transform.position);
            localCenter = b.ClosestPoint(localCenter);

            gameObject.transform.position = wagon.Grid.transform.TransformPoint(localCenter);
        }

        // Runs after the clamp, so the reparent with world position kept uses the corrected
        // position.
        base.OnEnter(interiorZone);
    }
}
