/*
 * Switches two groups of objects between active and inactive when named notifications arrive.
 * Awake turns the names into PropertyName values once. OnNotify matches each notification id
 * against both lists. A real change of state turns the active group on and the inactive group off,
 * or the reverse.
 */
using UnityEngine;
using UnityEngine.Playables;

public class PlayableNotifyActivation : PlayableNotify
{
    [NotNull, SerializeField]           private string[]    m_activationNotifications = EmptyArray<string>.Value;
    [NotNull, SerializeField]           private string[]    m_deactivationNotifications = EmptyArray<string>.Value;
    [NotNull, SerializeField, Tooltip("Objects active in active state.")] private Object[] m_active = EmptyArray<Object>.Value;
    [NotNull, SerializeField, Tooltip("Objects active in inactive state.")] private Object[] m_inactive = EmptyArray<Object>.Value;
        
    private PropertyName[] m_activeNames;
    private PropertyName[] m_inactiveNames;
    /// <summary>
    /// Starts false, so a deactivation before any activation changes nothing, and objects keep
    /// their scene state until the first activation.
    /// </summary>
    private bool m_isActive;
        
    [Validate("There must be at least one activation notification and one deactivation notification")]
    protected bool HasNotifications => m_activationNotifications.Length > 0 && m_deactivationNotifications.Length > 0;

    private void Awake()
    {
        m_activeNames = CreateNames(m_activationNotifications);
        m_inactiveNames = CreateNames(m_deactivationNotifications);
    }

    public override void OnNotify(Playable origin, INotification notification, object context)
    {
        if (m_activeNames.Contains(notification.id))
            SetState(true);
        // An id found in both lists ends in the inactive state, because this check runs after the
        // activation check.
        if (m_inactiveNames.Contains(notification.id))
            SetState(false);
    }

    private PropertyName[] CreateNames(string[] names)
    {
        var hashes = new PropertyName[names.Length];
        for (int i = 0; i < names.Length; i++)
            hashes[i] = new PropertyName(names[i]);
        return hashes;
    }

    private void SetState(bool isActive)
    {
        // Objects are touched only on a real change, so repeated notifications of the same kind do
        // nothing.
        if (m_isActive != isActive)
        {
            m_isActive = isActive;
            ActivateObjects();
        }
    }

    private void ActivateObjects()
    {
        Extensions.SetActive(m_active.OrEmpty(), m_isActive);
        Extensions.SetActive(m_inactive.OrEmpty(), !m_isActive);
    }
}
