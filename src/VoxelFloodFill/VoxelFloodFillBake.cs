/*
 * Holds serialized settings for a voxel flood-fill bake: a voxel data GUID, voxel size, shave
 * count, seed point and bounds, exposed read-only to subclasses. Validation fails while the GUID
 * is zero.
 */
using Rock;
using Rock.Serialization;
using UnityEngine;

public class VoxelFloodFillBake : MonoBehaviour
{
    [SerializeField, ReadOnlyField]
    private GUID m_voxelDataGuid = GUID.Empty;
    [SerializeField]
    private float m_voxelSize = 2f;
    [SerializeField]
    private int m_voxelShave;
    [SerializeField]
    private Vector3 m_seed = Vector3.zero;
    [SerializeField]
    private Bounds m_bounds = new(Vector3.zero, Vector3.one * 10f);

    [Validate("Voxel data cannot be null")]
    protected bool ValidateHasData => !m_voxelDataGuid.IsZero;

    public GUID VoxelDataGuid => m_voxelDataGuid;

    protected float VoxelSize => m_voxelSize;

    protected int VoxelShave => m_voxelShave;

    protected Vector3 Seed => m_seed;

    protected Bounds Bounds => m_bounds;
}
