/*
 * Shows the owning damage marker's health as a whole percentage and tints it with a color band.
 * The text and color are rewritten only when the health level changes.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DamageHudMarkerElement : HudMarkerElement
{
    [NotNull]
    [SerializeField]
    private string m_format = "{0.}%";
    [SerializeField]
    private ColorElement[] m_colors = EmptyArray<ColorElement>.Value;
    [NotNull]
    [SerializeField]
    private TextMeshProUGUI m_text;

    private DamageHudMarker m_marker;
    /// <summary>
    /// Starts at 0, so text and color are first written once the level differs from 0.
    /// </summary>
    private float m_healthLevel;

    protected override void OnInitialize()
    {
        m_marker = Source.Owner as DamageHudMarker;
    }

    private void LateUpdate()
    {
        float healthLevel = m_marker.Health.Level;

        if (m_healthLevel != healthLevel)
        {
            m_healthLevel = healthLevel;
            // The percentage is floored: level 0.456 gives 45.
            m_text.SetTextFormat(m_format, Mathf.FloorToInt(m_healthLevel * 100f));

            // The first band whose MaxHealthLevel is at least the level wins, so the order
            // matters. With bands 0.3, 0.7 and 1, a level of 0.5 takes the 0.7 color. If no band
            // matches, the color is left unchanged.
            foreach (ColorElement element in m_colors)
            {
                if (m_healthLevel <= element.MaxHealthLevel)
                {
                    m_text.color = element.Color;
                    break;
                }
            }
        }
    }

    [Serializable]
    public struct ColorElement
    {
        public float MaxHealthLevel;
        public Color Color;
    }
}
