/*
 * Each frame, collects every tracked map marker that sits on the map's current level and surface
 * view and that is either shown through shroud or lies where the island's map memory reports it
 * visible. It then lays those markers out on pooled child items under a container. Each item gets
 * its icon, tooltip, map position and size. For markers flagged as visible offscreen, the item is
 * clamped into the visible map window and an arrow is turned on. The memory is taken from the
 * current island on enable, so Update relies on OnEnable having run first.
 */
using System.Collections.Generic;
using UnityEngine;

public class MapMarkersUi : MonoBehaviour
{
    [NotNull, SerializeField]
    private MapUi m_map;

    [NotNull, SerializeField]
    private RectTransform m_markerContainer;

    [NotNull, SerializeField]
    private RectTransform m_markerTemplate;

    [SerializeField]
    private float m_edgeClampDistance;

    [SerializeField]
    private float m_circleClampDistance = 1;

    [SerializeField, Range(0, 1)]
    private float m_eccentricity = 1;

    // We need to cache the memory because querying it for the whole island would be too costly every update.
    private MapMemory m_memory;

    private void OnEnable()
    {
        m_memory = Island.Current.TryGetComponentSafe<MapMemory>();
    }

    private void Update()
    {
        // The list is filled and read only inside this scope, then reused next frame.
        using (var markers = m_markers.Temporary())
        {
            foreach (IMapMarker instance in TrackingHandler<IMapMarker>.Instances)
            {
                MapMarkerData marker = instance.Data;

                if (!marker.IsOnLevel(m_map.IslandLevel, m_map.Surface))
                {
                    continue;
                }

                // Markers not flagged as visible in shroud are kept only if the map memory reports
                // their XZ position visible on their own level and surface.
                if (!marker.VisibleInShroud && !m_memory.IsVisible(marker.IslandLevel, marker.Surface, marker.Position.GetXZ()))
                {
                    continue;
                }

                m_markers.Add(marker);
            }

            // Set number of active + shown markers
            TemplateCollection.Ensure(m_markerContainer.gameObject, m_markerTemplate.gameObject, m_markers.Count);

            // Child i of the container displays marker i, so this index must stay in step with the
            // list order; Ensure is relied on to leave at least Count children.
            int counter = 0;
            foreach (MapMarkerData marker in m_markers)
            {
                // Grab corresponding marker
                RectTransform markerTransform = (RectTransform)m_markerContainer.GetChild(counter++);
                MapMarkerItemUi markerData = markerTransform.GetComponent<MapMarkerItemUi>();

                // Reconfigure icon
                markerData.Icon.alphaHitTestMinimumThreshold = 0;
                markerData.Icon.overrideSprite = marker.Icon;
                // Alpha hit testing needs a readable texture, so the 0.5 threshold is set only
                // when the sprite actually shown has one; otherwise it stays 0 and the whole rect
                // receives hits.
                Sprite sprite = markerData.Icon.overrideSprite != null ? markerData.Icon.overrideSprite : markerData.Icon.sprite;
                if (sprite != null && sprite.texture.isReadable)
                {
                    markerData.Icon.alphaHitTestMinimumThreshold = 0.5f;
                }

                // Tooltip
                markerData.Tooltip.Text = marker.Tooltip;

                // Change position based on map position
                markerTransform.anchoredPosition = m_map.WorldToMapSpace(marker.Position);

                // Change size based on zoom. Assumes root is not scaled.
                if (marker.SizeOverride != default)
                {
                    // Example: SizeOverride (4,4), map Scale (0.5,0.5) and item localScale (2,2)
                    // give a rect size of (1,1), which the local scale draws as 2 map units, the
                    // same as 4 world units at this scale.
                    Vector2 size = marker.SizeOverride * m_map.Scale / markerTransform.localScale.GetXY();

                    markerTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, size.x);
                    markerTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, size.y);
                }
                else
                {
                    // Pooled items can be reused by a marker that had an override last frame, so
                    // the template size is reapplied every time.
                    markerTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, m_markerTemplate.rect.width);
                    markerTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, m_markerTemplate.rect.height);
                }

                // Arrow for active marker.
                RectTransform arrow = markerData.Arrow;
                if (marker.VisibleOffscreen)
                {
                    RectTransform mapRoot = (RectTransform)m_map.Map.parent;
                    // Work in the map root's local space, where its rect is the visible window no
                    // matter how the map content is panned.
                    Vector2 position = mapRoot.InverseTransformPoint(markerTransform.position).GetXY();

                    // Clamp to ellipse to get a smoother visual than just edge clamping the rect by itself, at least for some shapes.
                    if (m_circleClampDistance > 0)
                    {
                        position = MathUtil.ClampToEllipse(position, mapRoot.rect.Scale(m_circleClampDistance), m_eccentricity);
                    }

                    // Clamp to square.
                    position = MathUtil.ClampToRect(position, mapRoot.rect.Inflate(-m_edgeClampDistance));
                    Vector3 onCircle = mapRoot.TransformPoint(position);

                    // Check distance to original and clamped coordinates.
                    if ((onCircle - markerTransform.position).sqrMagnitude > 0.001f)
                    {
                        // A shift larger than 0.001 squared world units means the marker lay
                        // outside the clamp region, so it is pinned to the edge and the arrow is
                        // shown.
                        markerTransform.position = onCircle;
                        markerData.Arrow.gameObject.SetActive(true);

                        // Make the arrow point at the actual marker point
                        arrow.localRotation = Quaternion.LookRotation(Vector3.forward, position - mapRoot.rect.center);
                    }
                    else
                    {
                        markerData.Arrow.gameObject.SetActive(false);
                    }
                }
                else
                {
                    markerData.Arrow.gameObject.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Kept as a field with capacity 32 so the same storage is reused every frame.
    /// </summary>
    private List<MapMarkerData> m_markers = new List<MapMarkerData>(32);
}
