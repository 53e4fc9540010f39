/*
 * Relays foot indices from the tool's animator to the FootstepEvent on the tool's user. Awake
 * caches that event, so m_tool and its User must be set beforehand.
 */
using UnityEngine;

/// <summary>
/// Forwards animator footsteps onto user footstep events
/// </summary>
public class ToolAnimatorFootsteps : MonoBehaviour
{
    [NotNull]
    [SerializeField] private Tool m_tool;

    private EventInstance<FootstepEvent> m_userFootstep;
    
    private void Reset()
    {
        m_tool = GetComponentInParent<Tool>();
    }

    private void Awake()
    {
        m_userFootstep = m_tool.User.gameObject.GetEvent<FootstepEvent>();
    }
    
    private void OnAnimatorFoot(int footIndex)
    {
        FootstepEvent evnt;
        evnt.FootIndex = footIndex;
        m_userFootstep.Raise(ref evnt);
    }
}
