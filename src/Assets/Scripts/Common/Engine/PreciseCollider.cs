/*
 * Holds a hand-assigned list of child colliders and exposes it as PreciseColliders through the
 * PreciseColliderBase override. Editor validators require each entry to be a box, capsule or
 * sphere collider and to be disabled; the disabled check can fix itself by switching every listed
 * collider off with undo recorded.
 */
using System.Linq;
using Rock;
using UnityEngine;

public class PreciseCollider : PreciseColliderBase
{
    [NotNull, SerializeField]
    private Collider[] m_preciseColliders = EmptyArray<Collider>.Value;

    public override ArrayReader<Collider> PreciseColliders => m_preciseColliders;

    [Button]
    protected void Editor_LoadChildren()
    {
        EditorUtils.RecordUndo(this, "PreciseColliders.Load");
        // Undo is recorded before the array is replaced and the object is marked dirty after, so
        // the editor can revert and save the change.
        m_preciseColliders = GetComponentsInChildren<Collider>().Filter(s => !s.enabled);
        EditorUtils.SetDirty(this);
    }

    [Validate("Precise colliders must be primites")]
    protected ValidationErrors ValidateConvex()
    {
        if (!m_preciseColliders.All(s => s is BoxCollider || s is CapsuleCollider || s is SphereCollider))
        {
            return ValidationErrors.DefaultErrorWithFix;
        }
        return ValidationErrors.None;
    }

    [Validate("Precise colliders must be disabled")]
    protected ValidationErrors ValidateCollidersDisabled()
    {
        if (ValidationAttributeContext.Current.ApplyFix)
        {
            foreach (var collider in m_preciseColliders)
            {
                EditorUtils.RecordUndo(collider, "Disable colliders");
                collider.enabled = false;
                EditorUtils.SetDirty(collider);
            }
            return ValidationErrors.None;
        }
        // Null entries pass this check.
        if (!m_preciseColliders.All(s => s == null || !s.enabled))
        {
            return ValidationErrors.DefaultErrorWithFix;
        }
        return ValidationErrors.None;
    }
}
