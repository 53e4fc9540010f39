/*
 * Shows the rounded distance between the viewer and the marker's reported position in a localized
 * format, and rewrites the text only when the whole-metre value changes.
 */
using TMPro;
using UnityEngine;

public class HudMarkerDistanceText : HudMarkerElement, ILocalizable
{
    [SerializeField]
    private LocalizedString m_format = "{0:0.} m";

    [SerializeField]
    private TextMeshProUGUI m_text;

    private int m_lastDistance;

    private void Awake()
    {
        LocalizationManager.Localize(this);
    }

    private void Update()
    {
        if (m_text != null && Source != null && Viewer != null)
        {
            Vector3 ownerPosition;
            float priority;
            // Only the out position is used; the visibility result is ignored.
            Source.IsVisible(Viewer.transform.position, out ownerPosition, out priority);

            int distance = Mathf.RoundToInt(Vector3.Distance(ownerPosition, Viewer.transform.position));
            // m_lastDistance starts at 0, so if the first distance rounds to 0 the text stays as
            // authored.
            if (m_lastDistance != distance)
            {
                m_lastDistance = distance;
                m_text.SetTextFormat(m_format, distance);
            }
        }
    }
    void ILocalizable.Localize(LocalizationProcessor handler)
    {
        handler.Process(ref m_format);
    }
}
