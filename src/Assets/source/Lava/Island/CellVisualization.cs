/*
 * Draws scene gizmos: a cyan line and small sphere for each child landing site, and a large red
 * sphere at the center when a CellNode is present.
 */
using System.Collections.Generic;
using UnityEngine;

public class CellVisualization : MonoBehaviour
{
    /// <summary>
    /// Shared static buffer that GetComponentsInChildren fills; EnumerateAndClear empties it after
    /// each pass so it can be reused.
    /// </summary>
    private static readonly List<LandingSite> m_sites = new List<LandingSite>(32);

    private void OnDrawGizmos()
    {
        float sphereSizeMain = 3f;
        float sphereSizeSub = 1f;

        GetComponentsInChildren(m_sites);
        var centerPosition = transform.position + (Vector3.up * sphereSizeMain * 0.5f);

        foreach (var site in m_sites.EnumerateAndClear())
        {
            var position = site.transform.position + (Vector3.up * sphereSizeSub * 0.5f);

            Gizmos.color = Color.cyan;
            Gizmos.DrawLine(centerPosition, position);
            Gizmos.DrawSphere(position, sphereSizeSub);
        }

        Gizmos.color = Color.red;
        if (GetComponent<CellNode>() != null)
        {
            Gizmos.DrawSphere(centerPosition, sphereSizeMain);
        }
    }
}
