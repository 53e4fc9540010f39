/*
 * Places a UI element on a canvas for each HUD marker that is visible from the camera, and
 * refreshes them every LateUpdate. Markers are collected through HudMarkerLookup and tested
 * individually. Where two markers are too close, the lower-priority one is dropped. Elements are
 * spawned the first time a marker is shown, then positioned by normalized anchors. Positions
 * outside an inset edge shape are pulled onto that edge. Spawned elements are cached per marker
 * and hidden rather than destroyed. They are destroyed only when HudMarkerLookup reports the
 * marker removed or when this component is disabled.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CameraHudMarkers : MonoBehaviour
{
    public Canvas Screen;
    public Camera Camera;

    public bool PixelSnap = true;

    [Tooltip("How much should markers go to screen corners (0 = ellipse, 1 = square)")]
    public float Squarify      = 0.5f;
    /// <summary>
    /// The edge rect is passed to Rect.Squarify with 1 - Eccentricity.
    /// </summary>
    public float Eccentricity  = 0.5f;
    [Tooltip("Distance from edge of the screen")]
    public float EdgeDistance   = 50;
    [Tooltip("Hide low priority markers closer than this distance to other markers")]
    public float HideDistance = 0.5f;

    private List<HudMarkerElement> m_tmpBehaviours = new List<HudMarkerElement>(8);

    public DictionaryReader<IHudMarker, HudMarkerElement> Markers => m_elements;

    [Display(45)]
    public DictionaryValueReader<IHudMarker, HudMarkerElement> MarkerInstances => m_elements;

    /// <summary>
    /// Persists across frames while entries are hidden, so a marker that comes back reuses its
    /// element.
    /// </summary>
    private Dictionary<IHudMarker, HudMarkerElement> m_elements = new Dictionary<IHudMarker, HudMarkerElement>(32);

    void OnEnable()
    {
        Screen.enabled = true;
        // Removing the handler before adding it keeps a repeated enable from registering it twice.
        HudMarkerLookup.MarkerRemoved -= OnMarkerRemoved;
        HudMarkerLookup.MarkerRemoved += OnMarkerRemoved;
    }

    void OnDisable()
    {
        HudMarkerLookup.MarkerRemoved -= OnMarkerRemoved;

        if (Screen != null)
            Screen.enabled = false;

        foreach (var slot in m_elements)
        {
            if (slot.Value != null)
                slot.Value.gameObject.DestroyAuto();
        }

        m_elements.Clear();
        m_visibleList.Clear();
    }

    private struct Item
    {
        public IHudMarker        Marker;
        public HudMarkerElement  UiElement;
        public Vector3           Position;
        public float Priority;
    }

    /// <summary>
    /// Keeps last frame's shown items until the next LateUpdate, which uses them to hide markers
    /// that have become invisible.
    /// </summary>
    private List<Item> m_visibleList = new List<Item>(32);
    private List<IHudMarker> m_tmpList = new List<IHudMarker>(32);

    void LateUpdate()
    {
        Camera.ResetWorldToCameraMatrix();
        Screen.targetDisplay = Camera.targetDisplay;

        Vector3 worldPos = Camera.transform.position;

        using var _ = m_tmpList.Temporary();

        // Only elements shown last frame need hiding here. Markers that are still visible stay
        // active and are repositioned below.
        foreach (Item e in m_visibleList)
        {
            if (e.UiElement != null && e.Marker != null && !HudMarkerLookup.IsVisible(worldPos, e.Marker))
                e.UiElement.gameObject.SetActive(false);
        }

        m_visibleList.Clear();

        HudMarkerLookup.GetMarkers(worldPos, m_tmpList);

        foreach (IHudMarker marker in m_tmpList)
        {
            HudMarkerElement element = m_elements.GetValueOrDefault(marker);

            // A marker whose visibility test throws is logged with its Owner as context and
            // skipped for this frame, so the remaining markers still update.
            try
            {
                if (marker.IsVisible(Camera.transform.position, out Vector3 wMarkerPos, out float wMarkerPriority))
                {
                    Item item = new Item() {
                        Marker    = marker,
                        UiElement = element,
                        Position = wMarkerPos,
                        Priority = wMarkerPriority
                    };
                    m_visibleList.Add(item);
                }
                else if (element != null)
                    element.gameObject.SetActive(false);
            }
            catch (Exception ex)
            {
                Debug.LogException(ex, marker.Owner);
            }
        }

        // Filtering happens before spawning, so a suppressed marker never gets an element created
        // for it.
        Filter(m_visibleList);

        foreach (Item item in m_visibleList)
        {
            HudMarkerElement wMarker = item.UiElement;
            // This is null the first time a marker is shown, or if its cached element was
            // destroyed. In either case a fresh instance is spawned and cached.
            if (wMarker == null)
            {
                wMarker           = SpawnInstance(item.Marker);
                m_elements[item.Marker] = wMarker;
            }

            Vector2 anchorPos = CalculateAnchorPosition(item.Position, out bool inOnScreen);
            // Setting both anchors to the same normalized point with a zero offset pins the
            // element there, whatever the canvas size.
            wMarker.transform.anchorMin       = anchorPos;
            wMarker.transform.anchorMax       = anchorPos;
            wMarker.transform.anchoredPosition3D = Vector3.zero;
            wMarker.IsOnScreen               = inOnScreen;

            if (!wMarker.gameObject.activeSelf)
                wMarker.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Iterates backwards so that RemoveAt(i) never shifts an index still to be checked. An item is
    /// dropped when any other remaining item of equal or higher priority lies within HideDistance.
    /// With two equal-priority items at indices 0 and 1, index 1 is removed first. Index 0 then has
    /// no close partner and survives.
    /// </summary>
    private void Filter(List<Item> m_visibleList)
    {
        float hideSqrDst = HideDistance * HideDistance;

        for (int i = m_visibleList.Count - 1; i >= 0; i--)
        {
            Item me = m_visibleList[i];

            for (int j = 0; j < m_visibleList.Count; j++)
            {
                Item o = m_visibleList[j];
                if (i != j && me.Priority <= o.Priority)
                {
                    float sqrMagnitude = (me.Position - o.Position).sqrMagnitude;
                    if (sqrMagnitude < hideSqrDst)
                    {
                        m_visibleList.RemoveAt(i);

                        if (me.UiElement != null)
                            me.UiElement.gameObject.SetActive(false);
                        break;
                    }
                }
            }
        }
    }

    private Vector2 CalculateAnchorPosition(Vector3 worldPosition, out bool inOnScreen)
    {
        Vector3 screenPos = Camera.WorldToScreenPoint(worldPosition);

        RectTransform screenRect = (RectTransform) Screen.transform;
        // The canvas size in scaled units is the divisor for the final anchor.
        Vector2       screenSize = screenRect.sizeDelta * screenRect.localScale.GetXY();

        // A near-zero or huge size would make the division at the end meaningless, so the marker
        // is reported off-screen at anchor zero.
        if (screenSize.x < 1e-10 ||
            screenSize.y < 1e-10 ||
            screenSize.x > 1e+10 ||
            screenSize.y > 1e+10)
        {
            inOnScreen = false;
            return Vector2.zero;
        }

        Rect outScreenRect = new Rect(Vector2.zero, screenSize);
        outScreenRect = outScreenRect.Inflate(-EdgeDistance).Squarify(1 - Eccentricity);

        // AdjustScreenPosition returns true when it moved the point, so the marker counts as
        // on-screen only when its position was left unchanged.
        inOnScreen = !AdjustScreenPosition(ref screenPos, outScreenRect, Squarify);

        if (PixelSnap)
            screenPos = screenPos.Round(1f);

        // Converts the position to a 0..1 anchor. For example, (960, 540) on a 1920x1080 canvas
        // gives (0.5, 0.5).
        return ((Vector2) screenPos) / screenSize;
    }

    private static bool AdjustScreenPosition(ref Vector3 screenPos, Rect screenRect, float squarify)
    {
        Vector2 origScreenPos = new Vector2(screenPos.x, screenPos.y);

        // Maps the point into the range -1..1 relative to the rect: rect.position gives -1 and
        // rect.position + size gives +1.
        Vector2 dir = ((origScreenPos - screenRect.position) / screenRect.size * 2 - Vector2.one);
        // For points behind the camera (z < 0) the direction is flipped, so the marker ends up on
        // the side the target actually lies.
        dir = dir.normalized * (screenPos.z < 0 ? -1 : 1);

        // Dividing by the larger component puts the point on the unit square's boundary. For
        // example, (0.707, 0.707) becomes (1, 1), with magnitude 1.414.
        dir /= Math.Max(Math.Abs(dir.y), Math.Abs(dir.x));

        // With squarify 0 the corner point (1, 1) is clamped back to (0.707, 0.707) on the circle.
        // With squarify 1 it keeps the corner.
        dir = Vector2.ClampMagnitude(dir, Mathf.Lerp(1, 1.4142f, squarify));

        Vector2 outPos = (dir + Vector2.one) / 2 * screenRect.size + screenRect.position;

        // The edge point replaces the original only when the target is behind the camera or lies
        // outside the edge shape, meaning farther from the centre than the edge point.
        if (screenPos.z < 0 || (screenRect.center - outPos).sqrMagnitude < (screenRect.center - origScreenPos).sqrMagnitude)
        {
            screenPos.x = outPos.x;
            screenPos.y = outPos.y;
        }

        screenPos.z = 0;

        return (origScreenPos - new Vector2(screenPos.x, screenPos.y)).sqrMagnitude > 0.00001f;
    }

    /// <summary>
    /// Creates the marker's own prefab under the canvas, anchored bottom-left, and excludes it from
    /// saving. It then calls Initialize with the marker and the camera object on every
    /// HudMarkerElement component on the root object.
    /// </summary>
    private HudMarkerElement SpawnInstance(IHudMarker marker)
    {
        HudMarkerElement element = Instantiate(marker.UiElement, Screen.transform);
        element.gameObject.hideFlags |= HideFlags.DontSaveInEditor | HideFlags.DontSaveInBuild;
        element.transform.anchorMin       = Vector2.zero;
        element.transform.anchorMax       = Vector2.zero;
        element.transform.localScale      = Vector3.one;

        using var _ = m_tmpBehaviours.Temporary();
        element.GetComponents(m_tmpBehaviours);
        foreach (HudMarkerElement se in m_tmpBehaviours)
        {
            se.Initialize(marker, Camera.gameObject);
        }

        return element;
    }

    private void OnMarkerRemoved(IHudMarker marker)
    {
        // The entry may still be in m_visibleList. The null check on UiElement in the next
        // LateUpdate covers the destroyed element.
        if (m_elements.TryGetValue(marker, out HudMarkerElement uiElement))
        {
            m_elements.Remove(marker);

            if (uiElement != null)
                uiElement.gameObject.DestroyAuto();
        }
    }
}
