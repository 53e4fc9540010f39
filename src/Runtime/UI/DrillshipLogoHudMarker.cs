/*
 * Shows the drillship logo on a HUD marker. The logo is found above the source's owner when the
 * marker is initialized, and the image is updated whenever the logo changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class DrillshipLogoHudMarker : HudMarkerElement
{
    [NotNull]
    [SerializeField]
    private Image m_image;

    private DrillshipLogo m_logo;

    protected override void OnInitialize()
    {
        m_logo = Source.Owner.GetComponentInParent<DrillshipLogo>();

        // Subscribed here but released in OnDisable, so the handler stays attached until the
        // element is disabled.
        m_logo.Changed += OnLogoChanged;
        OnLogoChanged();
    }

    private void OnDisable()
    {
        m_logo.Changed -= OnLogoChanged;
    }

    private void OnLogoChanged()
    {
        if (m_image != null)
        {
            // Uses overrideSprite, so the Image keeps its own sprite underneath.
            m_image.overrideSprite = m_logo.Sprite;
            m_image.DisableSpriteOptimizations();
        }
    }
}
