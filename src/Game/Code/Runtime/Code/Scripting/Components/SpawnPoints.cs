/*
 * Stores spawn points as transforms local to this object, together with the capsule radius and
 * height used to place them, and hands out each point by index as a RelativeTransform bound to the
 * current transform.
 */
using UnityEngine;

public class SpawnPoints : MonoBehaviour
{
    [SerializeField]
    private float m_radius = 0.49f;

    [SerializeField]
    private float m_height = 2;

    [SerializeField]
    private QTransform[] m_transforms = EmptyArray<QTransform>.Value;

    public float Radius => m_radius;

    public float Height => m_height;

    public QTransform[] LocalTransforms
    {
        get => m_transforms;
        set => m_transforms = value;
    }

    public int Count => m_transforms.Length;

    public RelativeTransform this[int index] => new RelativeTransform(transform, ref m_transforms[index]);

    private void OnDrawGizmosSelected()
    {
        for (int i = 0; i < Count; i++)
        {
            // When the object is selected, a magenta sphere is drawn at each point's current world
            // position.
            Gizmos.color = Color.magenta;
            Gizmos.DrawWireSphere(this[i].WorldPosition, 0.25f);
        }
    }
}
