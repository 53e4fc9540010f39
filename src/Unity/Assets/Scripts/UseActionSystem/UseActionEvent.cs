/*
 * Relays the RpcEvent of the action named by m_action to an inspector UnityEvent. It subscribes
 * when enabled and unsubscribes when disabled.
 */
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Simple utility to subscribe to use action event and call event on receive.
/// </summary>
/// <seealso cref="UseActionReference" />
public class UseActionEvent : MonoBehaviour
{
    [SerializeField] private UseActionReference m_action;
    [SerializeField] private UnityEvent m_event;

    public UseActionReference Action => m_action;

    private UseActionList.Element m_subscribedAction;
    private EventHandler<UseActionList.Element> m_handler;

    private void Awake()
    {
        // Built once, so OnEnable and OnDisable add and remove the same delegate instance; a new
        // lambda would not match on removal.
        m_handler = (x) => m_event.Invoke();
    }

    private void OnEnable()
    {
        if (m_action.TryGetAction(out m_subscribedAction))
        {
            m_subscribedAction.RpcEvent += m_handler;
        }
    }

    private void OnDisable()
    {
        if (m_subscribedAction.IsValid)
        {
            m_subscribedAction.RpcEvent -= m_handler;
            m_subscribedAction = default;
        }
    }
}
