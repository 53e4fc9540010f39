using System;
using UnityEngine;
using Object = UnityEngine.Object;

// Two lists of objects switched together: Enable(true) activates the first list and deactivates the second,
// Enable(false) the opposite. Game objects are activated, components enabled.
[Serializable]
public struct ObjectList
{
    public static ObjectList Empty => new ObjectList { m_enabled = EmptyArray<Object>.Value, m_disabled = EmptyArray<Object>.Value };

    [SerializeField]
    private Object[] m_enabled;
    [SerializeField]
    private Object[] m_disabled;

    public ArrayReader<Object> EnabledObjects => m_enabled.OrEmpty();
    public ArrayReader<Object> DisabledObjects => m_disabled.OrEmpty();

    public void Enable(bool enabled)
    {
        SetActive(m_enabled, enabled);
        SetActive(m_disabled, !enabled);
    }

    private static void SetActive(Object[] objects, bool active)
    {
        if (objects == null) return;
        foreach (var obj in objects)
        {
            switch (obj)
            {
                case GameObject gameObject: gameObject.SetActive(active); break;
                case Behaviour behaviour: behaviour.enabled = active; break;
                case Renderer renderer: renderer.enabled = active; break;
                case Collider collider: collider.enabled = active; break;
            }
        }
    }
}
