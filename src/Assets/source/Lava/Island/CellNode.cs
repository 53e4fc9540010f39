/*
 * Editor-visible node holding the landing sites and landmarks of one island cell and its level,
 * plus a validation and an editor button that keep the site list in step with child LandingSite
 * components.
 */
using Rock;
using UnityEngine;

[ExecuteInEditMode]
public class CellNode : TrackingBehaviour<CellNode>
{
    [SerializeField, NotNull]
    private LandingSite[] m_sites = EmptyArray<LandingSite>.Value;
    [SerializeField, NotNull]
    private Landmark[] m_landmarks = EmptyArray<Landmark>.Value;
    [SerializeField]
    private string m_nodeName;

    [SerializeField, Tooltip("Island level of the cell node. 0 is surface, 1, 2, etc... are caves.")]
    private int m_islandLevel;

    public int IslandLevel => m_islandLevel;
    public ArrayReader<LandingSite> LandingSites => m_sites;
    public ArrayReader<Landmark> Landmarks => m_landmarks;
    public string DebugNodeName
    {
        get => m_nodeName;
        set => m_nodeName = value;
    }

    /// <summary>
    /// Set equality, so order and duplicates in m_sites do not matter.
    /// </summary>
    [Validate("LandingSites must match LandingSite components in child hierarchy")]
    protected bool ValidateLandingSite => gameObject
        .GetComponentsInChildren<LandingSite>(true)
        .SetEquals(m_sites);

    [Button]
    protected void Editor_SetSites()
    {
        // Includes inactive children, matching the validation above.
        m_sites = GetComponentsInChildren<LandingSite>(true);
        EditorUtils.SetDirty(this);
    }
}
