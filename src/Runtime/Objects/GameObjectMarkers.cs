/*
 * Names points on an object, such as menu or deploy spots, as a list of id and transform pairs
 * with a fallback default. Lookups by id return either the first match or the match nearest a
 * position, falling back to the default. Editor buttons fill the list from child components.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Rock.Collections;
using Rock.Unity;
using UnityEngine;
using Debug = UnityEngine.Debug;

[DisallowMultipleComponent]
public class GameObjectMarkers : MonoBehaviour
{
    [Serializable]
    public struct Element
    {
        [NotNull] public string Id;
        [NotNull] public Transform Transform;
    }

    [NotNull]
    [SerializeField]
    [Tooltip("Default marker when specific marker not found")]
    private Transform m_default;

    [NotNull]
    [SerializeField]
    [ReorderableList(SingleLine = true, Title = "Markers")]
    private Element[] m_elements = EmptyArray<Element>.Value;

    public Transform Default => m_default;
    public ArrayReader<Element> Markers => m_elements;

    public Transform this[string markerId]
    {
        get
        {
            foreach (Element element in m_elements)
            {
                // The comparison is case-sensitive and the first match wins; a match with a null
                // Transform returns null rather than the default.
                if (element.Id == markerId) return element.Transform;
            }

            return m_default;
        }
    }

    public Transform this[string markerId, Vector3 closestTo]
    {
        get
        {
            var process = new ClosestHelper<Transform>(closestTo);
            foreach (Element element in m_elements)
            {
                // Null transforms are skipped here, so only usable matches reach the ClosestHelper
                // built with closestTo.
                if (element.Id == markerId && element.Transform != null) process.Include(element.Transform);
            }

            return process.Result != null ? process.Result : m_default;
        }
    }

    [Button]
    private void Editor_AddMenu()
    {
        ProxyUseComponent[] proxyUse = GetComponentsInChildren<ProxyUseComponent>();
        // Keeps proxy-use children whose action target has an ActiveUserGameWindow, then orders
        // them by world height, lowest first.
        var userGameWindows = proxyUse.Where(s => s.Action.Target.TryGetComponentSafe<ActiveUserGameWindow>());
        ProxyUseComponent[] ordered = userGameWindows.OrderBy(s => s.transform.position.y).ToArray();

        foreach (ProxyUseComponent userWindow in ordered)
        {
            // Elements are appended without checking for existing entries, so pressing the button
            // twice adds each window again.
            m_elements = ArrayHelper.Append(m_elements, new Element { Id = "Menu", Transform = userWindow.transform });
        }

        // m_default == false uses the UnityEngine.Object bool conversion, which is true for a
        // missing or destroyed reference; in that case the first element becomes the default.
        if (m_default == false && m_elements.Length > 0) m_default = m_elements[0].Transform;
    }

    [Button]
    private void Editor_AddDeploy()
    {
        ProxyUseComponent[] proxyUse = GetComponentsInChildren<ProxyUseComponent>();
        var packDeploy = proxyUse.Where(s => s.Action.Target.TryGetComponentSafe<PackModuleUseTarget>());
        ProxyUseComponent[] ordered = packDeploy.OrderBy(s => s.transform.position.y).ToArray();

        foreach (ProxyUseComponent userWindow in ordered)
        {
            m_elements = ArrayHelper.Append(m_elements, new Element { Id = "Deploy", Transform = userWindow.transform });
        }

        if (m_default == false && m_elements.Length > 0) m_default = m_elements[0].Transform;
    }

    [Button]
    private void Editor_FindMarker()
    {
        if (m_default == null)
        {
            HudMarkerBehaviour[] markers = GetComponentsInChildren<HudMarkerBehaviour>();
            // Each pass overwrites m_default, so the last HudMarkerBehaviour found among the
            // children wins.
            foreach (HudMarkerBehaviour marker in markers)
            {
                m_default = marker.transform;
            }
        }
    }
}
