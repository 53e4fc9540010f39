using System;
using UnityEngine;
using Object = UnityEngine.Object;

// Two lists of objects switched together: Enable(true) activates the first list and deactivates the second,
// Enable(false) the opposite (as Extensions.SetActive switches them).
[Serializable]
public struct ObjectList
{
    public static ObjectList Empty => new ObjectList { m_enabled = EmptyArray<Object>.Value, m_disabled = EmptyArray<Object>.Value };

    [SerializeField]
    private Object[] m_enabled;
    [SerializeField]
    private Object[] m_disabled;

    public void Enable(bool enabled)
    {
        m_enabled.SetActive(enabled);
        m_disabled.SetActive(!enabled);
    }
}
