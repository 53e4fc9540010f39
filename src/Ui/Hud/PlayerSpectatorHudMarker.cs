/*
 * Marker element that shows, every frame, the name of the player in the spectator preview found
 * above its source, skipping the update while either is missing.
 */
using TMPro;
using UnityEngine;

public class PlayerSpectatorHudMarker : HudMarkerElement
{
    public TextMeshProUGUI TextElement;

    private PlayerSpectatorPreview m_preview;

    protected override void OnInitialize()
    {
        m_preview = Source.Owner.GetComponentInParent<PlayerSpectatorPreview>();
    }

    private void Update()
    {
        if (TextElement != null && m_preview != null && m_preview.Player != null)
        {
            TextElement.text = m_preview.Player.Name;
        }
    }
}
