/*
 * Shows the crosshair of the tool held by the user found through the parent source provider,
 * polling it every frame. Each crosshair prefab is instantiated once under this object and cached,
 * so switching back reuses the same instance. With no user or no tool, the default instance is
 * shown, and disabling the component resets to it.
 */
using System.Collections.Generic;
using UnityEngine;

public class CrosshairManager : MonoBehaviour
{
    [NotNull]
    [SerializeField]
    private GameObject m_defaultInstance = default;

    private Tool m_activeTool;
    private ToolUser m_user;
    private GameObject m_activePrefab;
    private GameObject m_activeInstance;
    /// <summary>
    /// Keyed by prefab, so tools that share a crosshair prefab also share one instance.
    /// </summary>
    private Dictionary<GameObject, GameObject> m_prefabLookup = new Dictionary<GameObject, GameObject>(8);

    private ICrosshairSourceProvider m_source;

    public Tool ActiveTool => m_activeTool;

    private void Awake()
    {
        m_activeInstance = m_defaultInstance;
        m_source = GetComponentInParent<ICrosshairSourceProvider>();
    }

    private void OnDisable()
    {
        SetTool(null);
    }

    private void Update()
    {
        SetTool(m_source.TryCacheUser(ref m_user) ? m_user.ActiveTool : null);
    }

    protected void SetTool(Tool newTool)
    {
        GameObject prefab = newTool != null ? newTool.CrosshairPrefab.GetGameObject() : null;

        if (prefab != m_activePrefab)
        {
            m_activeInstance.gameObject.SetActive(false);

            m_activePrefab = prefab;
            m_activeTool = newTool;

            if (m_activePrefab == null)
            {
                m_activeInstance = m_defaultInstance;
            }
            else if (!m_prefabLookup.TryGetValue(prefab, out m_activeInstance))
            {
                m_activeInstance = Instantiate(prefab, transform);
                m_prefabLookup[prefab] = m_activeInstance;
            }

            m_activeInstance.gameObject.SetActive(true);
        }
        else if (m_activeTool != newTool)
        {
            // Same prefab but a different tool: the instance is toggled off and on so its enable
            // and disable callbacks run for the new tool.
            m_activeInstance.gameObject.SetActive(false);
            m_activeTool = newTool;
            m_activeInstance.gameObject.SetActive(true);
        }
    }
}
