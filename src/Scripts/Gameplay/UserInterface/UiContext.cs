/*
 * Holds the UseContext a UI was opened for, together with the local player as its user; SetContext
 * captures both at once.
 */
using UnityEngine;

[DisallowMultipleComponent]
public class UiContext : MonoBehaviour
{
    private UseContext m_context;
    private GameObject m_user;

    /// <summary>
    /// Returns null when no UseContext is set or the one set has been destroyed.
    /// </summary>
    [Display(19)] public GameObject Context => m_context ? m_context.gameObject : null;
    [Display(25)] public UseContext UseContext => m_context;
    [Display(34)] public GameObject User => m_user;

    public virtual void SetContext(UseContext context)
    {
        m_context = context;
        m_user = Player.Local;
    }
}
