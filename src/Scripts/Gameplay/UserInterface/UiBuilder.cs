/*
 * Hands out children of a container in order. Each AddChild reuses the next existing child and
 * instantiates the template only past the end. Dispose deactivates every child that was not
 * claimed, so a using block leaves exactly the requested number active.
 */
using System;
using UnityEngine;

public struct UiBuilder : IDisposable
{
    GameObject m_container;
    GameObject m_childTemplate;
    private int m_childIndex;

    public UiBuilder(GameObject container, GameObject template)
    {
        m_container = container;
        m_childTemplate = template;
        m_childIndex = 0;
    }

    public GameObject AddChild()
    {
        GameObject child;

        if(m_childIndex >= m_container.transform.childCount)
        {
            child = UnityEngine.Object.Instantiate(m_childTemplate, m_container.transform);
            // New children are flagged DontSave so they are not saved with the scene.
            child.hideFlags = HideFlags.DontSave;
        }
        else
        {
            child = m_container.transform.GetChild(m_childIndex).gameObject;
        }

        if(!child.activeSelf)
            child.SetActive(true);

        ++m_childIndex;
        return child;
    }

    public void Dispose()
    {
        // For example, 5 existing children and 3 AddChild calls leave children 3 and 4 inactive.
        for(var i = m_childIndex; i < m_container.transform.childCount; i++)
            m_container.transform.GetChild(i).gameObject.SetActive(false);
    }
}
