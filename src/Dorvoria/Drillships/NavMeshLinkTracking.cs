using Unity.AI.Navigation;
using UnityEngine;

/// <summary>
/// Keeps a NavMesh link on a moving object (drillship) where the object is: the link is updated when it moved.
/// </summary>
public class NavMeshLinkTracking : MonoBehaviour
{
    [NotNull, SerializeField]
    private NavMeshLink m_link;

    private Matrix4x4 m_lastMatrix;

    public void UpdateTransform()
    {
        var matrix = transform.localToWorldMatrix;
        if (matrix != m_lastMatrix)
        {
            m_lastMatrix = matrix;
            m_link.UpdateLink();
        }
    }
}
