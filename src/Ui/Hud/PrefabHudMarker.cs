/*
 * Marker behaviour whose UI element is a serialized prefab that SetUiElementPrefab can replace at
 * runtime.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class PrefabHudMarker : HudMarkerBehaviour
{
    [SerializeField, NotNull, FormerlySerializedAs("UiElementPrefab")]
    private HudMarkerElement m_uiElementPrefab;

    public override HudMarkerElement UiElement => m_uiElementPrefab;

    public void SetUiElementPrefab(HudMarkerElement prefab)
    {
        m_uiElementPrefab = prefab;
    }
}
