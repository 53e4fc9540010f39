/*
 * Groups the SubTrigger shapes under one object and answers ray queries against them through a
 * SubTriggerRaycastProcessor built from m_children. The static Raycast first runs an ordinary
 * physics raycast. It then collects containers around the collider it hit, tests their shapes, and
 * returns whichever is nearer, the collider or a shape. The processor is built in Awake and
 * rebuilt by RefreshShapes, and transform updates are skipped while it has no Owner. Edit-mode
 * buttons fill m_children and replace trigger colliders with equivalent shapes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Unity.Mathematics;
using static Unity.Mathematics.math;

public class SubTriggerContainer : MonoBehaviour
{
    private static List<SubTriggerContainer> m_containers = new List<SubTriggerContainer>(16);

    [NotNull]
    [SerializeField] private SubTrigger[] m_children = Array.Empty<SubTrigger>();
    private SubTriggerRaycastProcessor m_processor;

    [Validate("SubTriggerContainer does not have it's children in the Children array.")]
    public bool Validate => m_children.EqualsElements(GetComponentsInChildren<SubTrigger>(true).Where(s => s.gameObject.GetComponentInParent<SubTriggerContainer>(true) == this).ToArray());

    private void Awake()
    {
        m_processor = new SubTriggerRaycastProcessor(transform, m_children);
    }
    private void OnDestroy()
    {
        m_processor.Dispose();
    }

    public void RefreshShapes()
    {
        // Call after editing m_children or the shapes. The old processor is disposed before a new
        // one is built from the current array.
        m_processor.Dispose();
        m_processor = new SubTriggerRaycastProcessor(transform, m_children);
    }
    public void UpdateTransform(int index)
    {
        if (m_processor.Owner != null)
        {
            m_processor.UpdateTransform(index);
        }
    }
    public void UpdateTransform(SubTrigger subtrigger)
    {
        if (m_processor.Owner != null)
        {
            // A sub-trigger not in m_children gives -1 and is ignored.
            var index = Array.IndexOf(m_children, subtrigger);
            if (index >= 0)
            {
                m_processor.UpdateTransform(index);
            }
        }
    }
    public void UpdateTransforms()
    {
        if (m_processor.Owner != null)
        {
            m_processor.UpdateTransforms();
        }
    }
    private bool Raycast(Vector3 origin, Vector3 direction, out SubTrigger.Hit closestHitInfo)
    {
        return m_processor.Raycast(origin, direction, out closestHitInfo);
    }

    public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit closestHitInfo, out Transform closestHit, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
    {
        // Length of the short second cast started at the first hit point, which finds colliders
        // just behind it whose containers should also be tested.
        const float additionalLength = 0.5f;
        // On a physics miss these defaults stay: distance is maxDistance, closestHit is null and
        // the method returns false. Shapes are tested only after a collider was hit.
        closestHitInfo = new RaycastHit() { distance = maxDistance };
        closestHit = null;
        if (Physics.Raycast(origin, direction, out var defaultHit, maxDistance, layerMask, queryTriggerInteraction))
        {
            var hits = defaultHit.point.Raycast(direction, additionalLength, layerMask, queryTriggerInteraction);
            using var containers = m_containers.Temporary();
            {
                // Depth 2 collects the first collider's container and the nearest container above
                // it. Colliders from the second cast add only their own container.
                AddContainer(defaultHit.collider, m_containers, 2);
                foreach (var item in hits)
                {
                    if (item.collider != defaultHit.collider)
                        AddContainer(item.collider, m_containers, 1);
                }
                closestHit = defaultHit.collider.transform;
                closestHitInfo = defaultHit;

                foreach (var container in m_containers)
                {
                    // A shape wins only if it is strictly nearer than the collider or an earlier
                    // shape. The collider's RaycastHit is kept, and only its distance and point
                    // are overwritten.
                    if (container.Raycast(origin, direction, out var subHit) && subHit.Distance < closestHitInfo.distance)
                    {
                        closestHit = subHit.Transform;
                        closestHitInfo = defaultHit;
                        closestHitInfo.distance = subHit.Distance;
                        closestHitInfo.point = (origin + (direction * subHit.Distance));
                    }
                }
            }
        }

        return closestHit != null;
    }
    private static void AddContainer(Component component, List<SubTriggerContainer> containers, int maxDepth)
    {
        // Searches upward from the component. A container already in the list stops the recursion,
        // which also prevents duplicates.
        var container = component.GetComponentInParent<SubTriggerContainer>();

        if (container != null && !containers.Contains(container))
        {
            containers.Add(container);

            // Each level continues from the container's parent, so maxDepth 2 adds at most this
            // container and one above it.
            if (maxDepth > 1 && container.transform.parent != null)
            {
                AddContainer(container.transform.parent, containers, maxDepth - 1);
            }
        }
    }

    [Button(ButtonFlags.EditMode)]
    public void LoadChildren()
    {
        EditorUtils.RecordUndo(this, "Load children");
        // Uses the same filter as Validate, so Validate holds afterwards. The change is recorded
        // for undo and the object is marked dirty.
        m_children = GetComponentsInChildren<SubTrigger>(true).Where(s => s.gameObject.GetComponentInParent<SubTriggerContainer>(true) == this).ToArray();
        EditorUtils.SetDirty(this);
    }
    [Button(ButtonFlags.EditMode)]
    public void ConvertTriggers()
    {
        // Only colliders on active objects are found here, and only triggers on child objects are
        // converted; a trigger on the container's own object stays.
        foreach (var item in GetComponentsInChildren<Collider>().Where(s=>s.gameObject.GetComponentInParent<SubTriggerContainer>(true) == this).ToArray())
        {
            if (item.isTrigger && item.gameObject != gameObject)
            {
                if (item.TryCast<Collider, BoxCollider>(out var boxCollider))
                {
                    var sub = EditorUtils.RecordUndoAddComponent<SubTriggerBox>(item.gameObject);
                    // The box keeps the collider's local center and size, so the shape matches the
                    // removed trigger.
                    sub.Center = boxCollider.center;
                    sub.Size = boxCollider.size;
                }
                else if (item.TryCast<Collider, SphereCollider>(out var sphereCollider))
                {
                    var sub = EditorUtils.RecordUndoAddComponent<SubTriggerSphere>(item.gameObject);
                    sub.Center = sphereCollider.center;
                    sub.Radius = sphereCollider.radius;
                }
                else if (item.TryCast<Collider, MeshCollider>(out var meshCollider))
                {
                }
                else
                {
                    Debug.LogError($"{nameof(ConvertTriggers)} - unsupported collider: {item}", item.gameObject);
                    // Unsupported colliders skip the destroy and are kept.
                    continue;
                }
                EditorUtils.RecordUndoDestroy(item);
            }
        }

        // Reloads m_children so it includes the shapes just added.
        LoadChildren();
    }
}
