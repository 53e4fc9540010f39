/*
 * Keeps m_count copies of a template under m_container in both edit mode and play mode. It repeats
 * the check on every Awake and Update through TemplateCollection.Ensure. With no prefab assigned,
 * the container's first child serves as the template.
 */
using UnityEngine;

[ExecuteInEditMode]
public class UiSpawnElement : MonoBehaviour
{
    [SerializeField] private GameObject m_prefab;
    [SerializeField] private int m_count = 1;
    [NotNull, SerializeField] private GameObject m_container;

    private void Awake()
    {
        EnsurePrefab();
    }

    private void Update()
    {
        EnsurePrefab();
    }

    private void EnsurePrefab()
    {
        var prefab = m_prefab;

        if(prefab == null && m_container != null && m_container.transform.childCount > 0)
            prefab = m_container.transform.GetChild(0).gameObject;

        if(m_container != null && prefab != null)
            TemplateCollection.Ensure(m_container, prefab, m_count, HideFlags.DontSave);
    }

    [Button(spacing: 42)]
    private void RefreshElements()
    {
        // Clears the elements through TemplateCollection.Destroy, using the same DontSave flag
        // they were created with; the next Update calls Ensure again.
        TemplateCollection.Destroy(m_container, HideFlags.DontSave);
    }
}
