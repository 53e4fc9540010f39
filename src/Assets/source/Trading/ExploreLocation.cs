/*
 * Marks a tracked exploration point with a quest key, an exploration task and a chosen nearest
 * landing site. In the editor, a button steps the choice through nearby landing sites. Candidates
 * come from a parent LandingSite and from every cell node of the enclosing QuestArea. They are
 * sorted by LandingSiteComparer against the task's position. When the component is selected, a
 * gizmo draws a raised bracket between the task and the chosen site.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ExploreLocation : TrackingBehaviour<ExploreLocation>
{
    #region Public Fields
    [NotNull]
    [SerializeField]
    [Tooltip("Explore location key, used by quests for filtering")]
    string m_key;
    [NotNull]
    [SerializeField]
    [Tooltip("Task(s) to perform during exploration")]
    Task m_exploreTask = default;

    [SerializeField]
    private LandingSite m_closestLandingSite;
    #endregion

    #region Main Properties
    public string Key
    {
        get => m_key;
        set => m_key = value;
    }

    public Task ExploreTask
    {   
        get => m_exploreTask;
        set => m_exploreTask = value;
    }

    public LandingSite ClosestLandingSite => m_closestLandingSite;
    #endregion

    #region Inspector Methods

    [Button]
    private void CycleLandingSites()
    {
        var neighbours = new List<LandingSite>();
        
        if (gameObject.TryGetComponentInParent(out LandingSite parentSite))
        {
            neighbours.Add(parentSite);
        }

        if (gameObject.TryGetComponentInParent(out QuestArea area))
        {
            foreach (var node in area.CellNodeLookup)
            {
                neighbours.AddRange(node.LandingSites);
            }
        }
            
        // With no candidates, the current choice is left unchanged.
        if (neighbours.Count == 0)
            return;

        var comparer = new LandingSiteComparer() { ReferencePosition = ExploreTask.transform.position };
        neighbours.Sort(comparer);

        int p = 0;

        // The first press picks index 0, the first site after sorting. Later presses advance and
        // wrap: with 3 sites and the current one at index 2, (2+1)%3 gives 0. A current site
        // missing from the list gives -1+1 = 0.
        if (m_closestLandingSite != null)
            p = (neighbours.IndexOf(m_closestLandingSite) + 1) % neighbours.Count;
        
        // Undo is recorded before the change, and the object is marked dirty so the editor keeps
        // it.
        this.RecordUndo("Change Landing Site");
        m_closestLandingSite = neighbours[p];
        this.SetDirty();
        EditorUtils.RepaintSceneView();
    }

    private void OnDrawGizmosSelected()
    {
        if (m_closestLandingSite)
        {
            Gizmos.color = Color.green;
            Gizmos.matrix = Matrix4x4.identity;

            var s = ExploreTask.transform.position;
            var e = m_closestLandingSite.transform.position;
            // The bracket rises 50 units above the higher endpoint. With a task at y=10 and a site
            // at y=30, the horizontal line runs at y=80.
            var d = Math.Max(s.y, e.y) + 50;

            var p = e;
            var q = s;

            q.y = d;
            p.y = d;
            
            Gizmos.DrawLine(s, q);
            Gizmos.DrawLine(e, p);
            Gizmos.DrawLine(q, p);

            Gizmos.DrawSphere(q, 5);
            Gizmos.DrawSphere(p, 5);
        }
    }
    #endregion
}
