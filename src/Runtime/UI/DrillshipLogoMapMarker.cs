/*
 * Keeps the map marker icon in step with the drillship logo found on a parent, subscribing to its
 * changes on enable and unsubscribing on disable.
 */
using UnityEngine;

public class DrillshipLogoMapMarker : DynamicMapMarker
{
    private DrillshipLogo m_logo;

    protected override void OnEnable()
    {
        base.OnEnable();

        m_logo = GetComponentInParent<DrillshipLogo>();
        m_logo.Changed += OnLogoChanged;
        // The immediate call sets the icon without waiting for the first change.
        OnLogoChanged();
    }

    protected override void OnDisable()
    {
        m_logo.Changed -= OnLogoChanged;
        base.OnDisable();
    }

    private void OnLogoChanged()
    {
        Icon = m_logo.Sprite;
    }
}
