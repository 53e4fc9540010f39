using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Can be used for various visual components that can be closed, the state is persisted per session.
/// Meaning that when the notification is closed it gets re-opened after application is re-launched.
/// </summary>
public class StartupNotification : MonoBehaviour
{
    private static HashSet<string> m_closedBoxes = new HashSet<string>();
    
    [UnityEngine.Tooltip("Unique key of the notification")]
    [SerializeField]
    private string m_key;
    
    private void Awake()
    {
        if (!m_closedBoxes.Add(m_key))
        {
            gameObject.SetActive(false);
        }
    }
}
