/*
 * Holds a wagon's scene references and precomputed track geometry, which code outside this class
 * reads through the properties. CalculatePlacementData derives the overhangs, wheelbase and
 * front-tracks local pose from the track and coupler transforms. The editor button stores these
 * values, and ValidatePlacement recomputes them to flag stale stored data. Saving and loading hand
 * the module list to the grid, and the persistent hierarchy reports the grid's direct child
 * modules.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Base wagon component.
/// </summary>
public class Wagon : MonoBehaviour, IPersistentBehaviour<DataWagon>, IPersistentHierarchy
{
    [NotNull, SerializeField] private NetworkIdentity m_identity;
    [NotNull, SerializeField] private GridContainer m_grid;
    [NotNull, SerializeField] private WagonEffects m_effects;
    [NotNull, SerializeField] private Transform m_frontTracks;
    [NotNull, SerializeField] private Transform m_rearTracks;
    /// <summary>
    /// The coupler and corridor below are optional; when either is null, its overhang is computed
    /// as 0.
    /// </summary>
    [SerializeField] private Transform m_frontCoupler;
    [SerializeField] private WagonCorridor m_rearCorridor;
    [NotNull, SerializeField] private Zone m_interior;
    [NotNull, SerializeField] private DrillshipTrash m_trash;
    [NotNull, SerializeField] private SpawnPoints m_spawnPoints;

    /// <summary>
    /// The ReadOnlyField values below are written by RecalculatePlacementData, so they go stale
    /// whenever the tracks or couplers are moved.
    /// </summary>
    [SerializeField, Tooltip("Local transform of the front tracks relative to the segment"), ReadOnlyField] 
    private QTransform m_frontTracksLocalTransform = QTransform.Identity;
    /// <summary>
    /// Kept in wagon local space; IsInProximity and the gizmo convert into that space before using
    /// it.
    /// </summary>
    [SerializeField, Tooltip("Segment bounds, includes packed segment and at least half of the corridors")]
    private Bounds m_proximityBounds;

    [SerializeField, Tooltip("Distance from front coupler to front tracks"), ReadOnlyField] private float m_frontOverhang;
    [SerializeField, Tooltip("Distance from rear tracks to rear coupler"), ReadOnlyField] private float m_rearOverhang;
    [SerializeField, Tooltip("Distance between front and rear tracks"), ReadOnlyField] private float m_wheelBase;

    public NetworkIdentity Identity => m_identity;
    public GridContainer Grid => m_grid;
    public WagonEffects Effects => m_effects;
    public Transform FrontTracks => m_frontTracks;
    public Transform RearTracks => m_rearTracks;
    public Transform FrontCoupler => m_frontCoupler;
    public WagonCorridor RearCorridor => m_rearCorridor;
    public Zone Interior => m_interior;
    public DrillshipTrash Trash => m_trash;
    public SpawnPoints SpawnPoints => m_spawnPoints;
    public Bounds ProximityBounds => m_proximityBounds;

    public float FrontOverhang => m_frontOverhang;
    public float RearOverhang => m_rearOverhang;
    public float Wheelbase => m_wheelBase;
    public QTransform FrontTracksLocalTransform => m_frontTracksLocalTransform;

    [Button]
    public void RecalculatePlacementData()
    {
        // Undo is recorded before the out parameters overwrite the fields, and SetDirty afterwards
        // lets the editor keep the change.
        this.RecordUndo("Recalculate placement");
        CalculatePlacementData(out m_frontOverhang, out m_rearOverhang, out m_wheelBase, out m_frontTracksLocalTransform);
        this.SetDirty();
    }
    
    protected void CalculatePlacementData(out float frontOverhang, out float rearOverhang, out float wheelBase, out QTransform frontTracksLocalTransform)
    {
        // The rear-to-front track axis: overhangs are projections onto it, so sideways offsets
        // don't count. Example: front tracks (0,0,10), rear (0,0,0), coupler (0,1,12) gives normal
        // (0,0,1), frontOverhang 2 and wheelBase 10.
        Vector3 normal = (m_frontTracks.transform.position - m_rearTracks.transform.position).normalized;
        frontOverhang = m_frontCoupler != null ? Vector3.Dot(normal, m_frontCoupler.transform.position - m_frontTracks.transform.position) : 0f;
        // The corridor's position serves as the rear end point; the value is positive when the
        // corridor lies behind the rear tracks.
        rearOverhang = m_rearCorridor != null ? Vector3.Dot(normal, m_rearTracks.transform.position - m_rearCorridor.transform.position) : 0f;
        wheelBase = Vector3.Distance(m_frontTracks.transform.position, m_rearTracks.transform.position);
        // Track positions are stored in wagon local space so the result holds wherever the wagon
        // is placed.
        var trainPlacementLocalFront = transform.InverseTransformPoint(m_frontTracks.transform.position);
        var trainPlacementLocalRear = transform.InverseTransformPoint(m_rearTracks.transform.position);
        frontTracksLocalTransform = QTransform.FromPoints(trainPlacementLocalFront, trainPlacementLocalRear, Vector3.up);
    }

    [Validate("Segment placement data are outdated and need recalculation, use RecalculatePlacementData")]
    protected bool ValidatePlacement()
    {
        CalculatePlacementData(
            out float frontOverhang, out float rearOverhang, out float wheelBase,
            out QTransform frontTracksLocalTransform);

        // Tolerance is 0.0001 per value; only the position of the stored transform is compared,
        // not its rotation.
        bool overhangEquals = MathUtil.WithinEpsilon(frontOverhang, m_frontOverhang, 0.0001f)
            && MathUtil.WithinEpsilon(rearOverhang, m_rearOverhang, 0.0001f);
        bool wheelbaseEqual = MathUtil.WithinEpsilon(wheelBase, m_wheelBase, 0.0001f);
        bool trainPlacementEquals =
            MathUtil.WithinEpsilon(frontTracksLocalTransform.Position.x, m_frontTracksLocalTransform.Position.x, 0.0001f)
            && MathUtil.WithinEpsilon(frontTracksLocalTransform.Position.y, m_frontTracksLocalTransform.Position.y, 0.0001f)
            && MathUtil.WithinEpsilon(frontTracksLocalTransform.Position.z, m_frontTracksLocalTransform.Position.z, 0.0001f);

        return overhangEquals && wheelbaseEqual && trainPlacementEquals;
    }
    
    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.cyan;
        Gizmos.matrix = transform.localToWorldMatrix;
        Gizmos.DrawWireCube(m_proximityBounds.center, m_proximityBounds.size);
    }

    /// <summary>
    /// Compares squared distance to the squared threshold; any point inside the bounds has distance
    /// 0. Example: the default 0.01 allows a squared distance up to 0.0001.
    /// </summary>
    public bool IsInProximity(Vector3 point, float threshold = 0.01f)
    {
        var localPoint = transform.worldToLocalMatrix.MultiplyPoint(point);
        return m_proximityBounds.SqrDistance(localPoint) <= threshold * threshold;
    }
    
    /// <summary>
    /// Does nothing here; subclasses may override it to react to the wagon's position in the train.
    /// </summary>
    public virtual void SwitchParts(int wagonIndex, int wagonCount) { }

    #region Train manager runtime wagon save - load

        void IPersistentBehaviourBase<DataWagon>.Save(DataWagon data)
        {
            m_grid.Save(data.Modules);
        }

        void IPersistentBehaviour<DataWagon>.Load(DataWagon data)
        {
            m_grid.Load(data.Modules);
        }

    #endregion
    
    #region Train manager persistent hierarchy

        void IPersistentHierarchy.GetChildren(HashSet<GameObject> results)
        {
            // Only the grid object's direct children are reported, not modules nested deeper.
            foreach (GridModule module in m_grid.gameObject.GetComponentsInDirectChildren<GridModule>())
                results.Add(module.gameObject);
        }

    #endregion
}
