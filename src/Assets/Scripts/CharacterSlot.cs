/*
 * Attaches this object to a character skeleton by pointing a single-source Unity constraint at a
 * slot transform whenever a skeleton-changed event arrives. Awake subscribes through the event
 * source, and OnDestroy unsubscribes. Each event resolves a target in GetSlot, then
 * UpdateConstraint writes it into source 0. EvaluateConstraint applies that source's pose
 * directly.
 */
using UnityEngine;
using UnityEngine.Animations;

public class CharacterSlot : MonoBehaviour
{
    [NotNull] [SerializeField] private Animator m_animator;
    [NotNull] [SerializeField] private GameObjectEvents m_events;
    
    [NotNull] [SerializeField] [Tooltip("Character slot name as used in CharacterSkeletonSlots component")]
    private string m_slotName;

    [SerializeField] [Tooltip("Bone to use when slot not found")] private HumanBodyBones m_defaultBone;

    [SerializeField] [RefType(typeof(IConstraint), true)] [Tooltip("Constraint to attach the object")]
    private Behaviour m_constraint;

    public Behaviour Constraint => m_constraint;

    /// <summary>
    /// UpdateConstraint and EvaluateConstraint only touch source index 0, so exactly one source is
    /// required.
    /// </summary>
    [Validate("Only ParentConstraint and RotationConstraint with single source is supported")]
    protected bool Validate => m_constraint == null || ((m_constraint is ParentConstraint || m_constraint is RotationConstraint) && ((IConstraint) m_constraint).sourceCount == 1);

    private EventCachedSubscriber<SkeletonChangedEvent> m_skeletonChanged;

    private void Awake()
    {
        m_skeletonChanged = new EventCachedSubscriber<SkeletonChangedEvent>(OnSkeletonChanged);
        m_skeletonChanged.Subscribe(m_events);
    }

    private void OnDestroy()
    {
        m_skeletonChanged.Unsubscribe();
    }

    private void OnSkeletonChanged(SkeletonChangedEvent eventArgs)
    {
        UpdateConstraint(GetSlot(eventArgs.Skeleton));
    }

    private Transform GetSlot(Transform skeletonRoot)
    {
        // Fallback order is the named slot on the root's CharacterSkeletonSlots, then the
        // animator's humanoid bone, then the skeleton root itself.
        if (skeletonRoot.TryGetComponent<CharacterSkeletonSlots>(out var skeletonSlots) &&
            skeletonSlots.TryGetSlot(m_slotName, out Transform slot))
        {
            return slot;
        }

        if (m_animator.TryGetBoneTransform(m_defaultBone, out Transform bone))
        {
            return bone;
        }

        return skeletonRoot;
    }

    /// <summary>
    /// Replaces source 0 with full weight and leaves the constraint's configured offsets unchanged.
    /// </summary>
    private void UpdateConstraint(Transform parent)
    {
        if (m_constraint == null)
        {
            return;
        }

        ((IConstraint) m_constraint).SetSource(0, new ConstraintSource
        {
            weight = 1.0f,
            sourceTransform = parent
        });
    }

    /// <summary>
    /// Sets the pose at once from source 0 rather than waiting for the constraint to run, so a
    /// source transform must already be set.
    /// </summary>
    public void EvaluateConstraint()
    {
        if (m_constraint is ParentConstraint parentConstraint)
        {
            var source = parentConstraint.GetSource(0);
            var translationOffset = parentConstraint.GetTranslationOffset(0);
            var rotationOffset = parentConstraint.GetRotationOffset(0);
            
            // The translation offset is read in the source's local space, and the rotation offset
            // is applied after the source rotation.
            parentConstraint.transform.SetPositionAndRotation(source.sourceTransform.TransformPoint(translationOffset), source.sourceTransform.rotation * Quaternion.Euler(rotationOffset));
        } 
        else if (m_constraint is RotationConstraint rotationConstraint)
        {
            var source = rotationConstraint.GetSource(0);
            rotationConstraint.transform.rotation = source.sourceTransform.rotation * Quaternion.Euler(rotationConstraint.rotationOffset);
        }
    }
}
