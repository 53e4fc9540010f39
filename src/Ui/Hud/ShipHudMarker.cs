/*
 * Marker element that labels a Train with TextFormat filled in with the name of the train's
 * current landing site, or an empty string when it has none. The formatted text is cached and
 * rebuilt only when the location changes, and without a Train the label stays empty.
 */
using TMPro;
using UnityEngine;

public class ShipHudMarker : HudMarkerElement
{
    public string TextFormat;
    public TextMeshProUGUI TextElement;

    private string m_tmpText;
    private Train m_train;
    private LandingSite m_site;

    private string GetText()
    {
        if (m_train != null)
        {
            var drillshipLocation = m_train.Location;
            if (m_site != drillshipLocation)
            {
                m_site = drillshipLocation;
                m_tmpText = string.Format(TextFormat, m_site != null ? m_site.Name : string.Empty);
            }
            return m_tmpText;
        }

        return string.Empty;
    }

    protected override void OnInitialize()
    {
        m_train = Source.Owner.GetComponentInParent<Train>();
    }

    private void Update()
    {
        if (TextElement != null)
        {
            TextElement.text = GetText();
        }
    }
}
