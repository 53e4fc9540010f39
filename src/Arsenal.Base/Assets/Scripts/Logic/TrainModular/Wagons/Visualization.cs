/*
 * Draws editor gizmos for a wagon. Green vertical markers rise above each bogie. When both bogies
 * exist, a green line joins them at DrawHeight, red overhang lines extend toward the front coupler
 * and the rear corridor, arrows point toward the front and spheres mark the rear ends.
 */
using UnityEngine;

public class WagonVisualization : MonoBehaviour
{
    public const float DrawHeight = 12;

    private void OnDrawGizmos()
    {
        Vector3 height = Vector3.up * DrawHeight;

        Gizmos.color = Color.green;
        Wagon target = gameObject.TryGetComponentSafe<Wagon>();

        if (target.FrontTracks != null)
        {
            Gizmos.DrawLine(target.FrontTracks.transform.position, target.FrontTracks.transform.position + height);
        }

        if (target.RearTracks != null)
        {
            Gizmos.DrawLine(target.RearTracks.transform.position, target.RearTracks.transform.position + height);
        }

        if (target.FrontTracks != null && target.RearTracks != null)
        {
            // Unit vector from the rear bogie to the front one; the front overhang extends along
            // it and the rear overhang runs against it.
            Vector3 dir = (target.FrontTracks.transform.position - target.RearTracks.transform.position).normalized;
            Gizmos.color = Color.red;
            if (target.FrontCoupler != null)
            {
                Vector3 end = target.FrontTracks.transform.position + height;
                Vector3 start = end + dir * target.FrontOverhang;
                Gizmos.DrawLine(end, start);
                DrawArrow(start, dir, 0.5f);
            }

            if (target.RearCorridor != null)
            {
                Vector3 start = target.RearTracks.transform.position + height;
                Vector3 end = start - dir * target.RearOverhang;
                Gizmos.DrawLine(start, end);
                Gizmos.DrawSphere(end, 0.25f);
            }

            Gizmos.color = Color.green;
            Gizmos.DrawLine(target.FrontTracks.transform.position + height, target.RearTracks.transform.position + height);
            DrawArrow(target.FrontTracks.transform.position + height, dir, 0.5f);
            Gizmos.DrawSphere(target.RearTracks.transform.position + height, 0.25f);
        }
    }

    private void DrawArrow(Vector3 position, Vector3 dir, float scale)
    {
        Bounds bounds = EditorResources.ConeMesh.bounds;
        // Moves the cone back by its scaled furthest z bound, so the point furthest along dir
        // lands on the given position. For example, with center.z 0, extents.z 1 and scale 0.5,
        // the cone moves back 0.5.
        position -= dir * scale * (bounds.center.z + bounds.extents.z);

        Gizmos.DrawMesh(EditorResources.ConeMesh, position, Quaternion.LookRotation(dir), Vector3.one * scale);
    }
}
