/*
 * Holds one source's movement stats and contributes them to the nearest MovementModifierStack on
 * this object or a parent, registering while enabled and flagging the stack to recompute.
 */
using UnityEngine;

public class MovementModifier : MonoBehaviour
{
    [SerializeField]
    private MovementStats m_stats = MovementStats.Default;

    private MovementModifierStack m_modifiers;

    /// <summary>
    /// Returned by ref so callers can edit the stats in place; the stack sees edits only after
    /// MarkDirty.
    /// </summary>
    public ref MovementStats Stats => ref m_stats;

    private void Awake()
    {
        // Looked up once; with no stack found, every call below does nothing.
        m_modifiers = this.GetComponentInParent<MovementModifierStack>();
    }

    private void OnEnable()
    {
        if (m_modifiers != null)
        {
            m_modifiers.Register(this);
        }
    }

    private void OnDisable()
    {
        if (m_modifiers != null)
        {
            m_modifiers.Unregister(this);
        }
    }

    private void OnAnimatorMove()
    {
        // Flags the stack on each animator move, so stats driven by an Animator on this object are
        // picked up.
        MarkDirty();
    }

    public void MarkDirty()
    {
        if (m_modifiers != null)
        {
            m_modifiers.MarkDirty();
        }
    }
}
