/*
 * Marks map areas whose temperature replaces the normal value, using the marker's icon sprite as
 * the shape of the area. Enabled instances join a shared tracking list and leave it when disabled.
 * TryGetTemperature walks that list, keeps areas on the requested island level that are not
 * surface markers, maps the query point into each area's rectangle as 0..1 coordinates, and
 * samples the icon's alpha there. Among the areas that hit, the hottest one is returned.
 */
using UnityEngine;

public class MapTemperatureOverride : MapMarker
{
    [SerializeField, Tooltip("Temperature inside radius")]
    private float m_temperature = 1200.0f;

    [SerializeField, Tooltip("Minimum alpha value to detect pixel as having temperature override")]
    private float m_alphaMinimumThreshold = 0.5f;

    public float Temperature => m_temperature;

    protected override void OnEnable()
    {
        base.OnEnable();
        TrackingHandler<MapTemperatureOverride>.AddInstance(this);
    }

    protected override void OnDisable()
    {
        // Removal happens before base.OnDisable, the reverse of the OnEnable order, so the
        // instance leaves the list before the base marker tears down.
        TrackingHandler<MapTemperatureOverride>.RemoveInstance(this);
        base.OnDisable();
    }

    public static bool TryGetTemperature(Vector2 position, int islandLevel, out MapTemperatureOverride temperature)
    {
        // Stays null when no area matches, which makes the method return false.
        temperature = null;
        foreach (var tempArea in TrackingHandler<MapTemperatureOverride>.Instances)
        {
            Vector2 relativePosition;
            // The area is a rectangle of SizeOverride centred on the transform's XZ position.
            if (tempArea.IslandLevel == islandLevel && !tempArea.Surface && TryGetRelativePosition(tempArea.transform.position.GetXZ(), tempArea.SizeOverride, position, out relativePosition))
            {
                // The temperature check runs first, so a cooler area skips the texture sample; on
                // equal temperatures the earlier instance is kept. Example: two areas at 800 and
                // 1200 both cover the point, and 1200 is returned.
                if ((temperature == null || tempArea.m_temperature > temperature.m_temperature) && RaycastSprite(tempArea.Icon, relativePosition, tempArea.m_alphaMinimumThreshold))
                {
                    temperature = tempArea;
                }
            }
        }

        return temperature != null;
    }

    private static bool RaycastSprite(Sprite sprite, Vector2 normalizedPosition, float alphaMinimumThreshold)
    {
        // GetPixelBilinear takes normalized UV coordinates, which is why the relative position is
        // passed straight through; the texture must be CPU-readable.
        return sprite.texture.GetPixelBilinear(normalizedPosition.x, normalizedPosition.y).a >= alphaMinimumThreshold;
    }

    private static Vector2 GetRelativePosition(Vector2 areaCenter, Vector2 areaSize, Vector2 worldPosition)
    {
        var areaMin = areaCenter - areaSize / 2.0f;
        var areaMax = areaCenter + areaSize / 2.0f;

        // Example: centre (10,10) and size (4,4) give min (8,8) and max (12,12), so world point
        // (11,9) maps to (0.75, 0.25).
        return new Vector2(Mathf.InverseLerp(areaMin.x, areaMax.x, worldPosition.x),
            Mathf.InverseLerp(areaMin.y, areaMax.y, worldPosition.y));
    }

    private static bool TryGetRelativePosition(Vector2 areaCenter, Vector2 areaSize, Vector2 worldPosition,
        out Vector2 relativePosition)
    {
        relativePosition = GetRelativePosition(areaCenter, areaSize, worldPosition);
        return relativePosition.x >= 0.0f && relativePosition.y >= 0.0f && relativePosition.x <= 1.0f &&
               relativePosition.y <= 1.0f;
    }
}
