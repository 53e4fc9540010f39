/*
 * Draws the local player's armor as a row of slider segments, each standing for m_segmentHP of
 * maximum armor HP, filled left to right from the current level. Missing segments are cloned from
 * the first slider, and extra ones are hidden, so at runtime the list only grows. Getter is a
 * public hook that can be swapped to read armor from another source. The edit-mode buttons
 * rebuild, add or remove clones while keeping the previewed fill level.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class ArmorHud : MonoBehaviour
{
    [SerializeField, NotNull] private RectTransform m_segmentContainer;

    [SerializeField, NotNull] private GameObject m_container;

    [SerializeField] private float m_segmentHP = 50;

    [SerializeField, NotNull]
    private List<Slider> m_segments = new(8);

    [SerializeField] private bool m_hideEmpty = true;

    public TryCacheDelegate<Armor> Getter = delegate(ref Armor armor) { return Player.Local.TryCacheComponentSafe(ref armor); };
    private Armor m_armor;

    /// <summary>
    /// SetSegments and the editor buttons all clone m_segments[0], so the first slider acts as the
    /// template.
    /// </summary>
    [Validate("At least one segment must be defined")]
    protected bool ValidateSegment => m_segments.Count > 0;

    [Slider(0, 1)]
    protected float FillLevel
    {
        get
        {
            return m_segments.Where(s => s.gameObject.activeSelf).Average(s => s.normalizedValue);
        }

        set
        {
            SetSegments(m_segments.Count(s => s.gameObject.activeSelf), value);
        }
    }

    private void LateUpdate()
    {
        if (Getter(ref m_armor))
        {
            if (m_armor.Definition != null)
            {
                // Example: MaxHP 120 with m_segmentHP 50 gives 3 segments totalling 150 HP. At
                // Level 0.5, hp is 60 and the fill is 0.4, so segment 0 is full, segment 1 is 20%
                // full and segment 2 is empty.
                int segmentCount = Mathf.CeilToInt(m_armor.Definition.MaxHP / m_segmentHP);
                float hp = m_armor.Definition.MaxHP * m_armor.Level;
                float totalSegmentHp = m_segmentHP * segmentCount;

                SetSegments(segmentCount, hp / totalSegmentHp);
            }
            else
            {
                // With no definition, a single empty segment is shown.
                SetSegments(1, 0);
            }
        }

        if (m_container != null && m_hideEmpty)
        {
            // When hiding is on, the HUD is visible only while an armor component exists with a
            // level above zero.
            m_container.SetActive(m_armor != null && m_armor.Level > 0);
        }
    }


    private void SetSegments(int segmentCount, float fillLevel)
    {
        while (m_segments.Count < segmentCount)
        {
            m_segments.Add(Instantiate(m_segments[0], m_segmentContainer));
        }

        for (var i = 0; i < m_segments.Count; ++i)
        {
            Slider segment = m_segments[i];

            if (i < segmentCount)
            {
                segment.gameObject.SetActive(true);
                // InverseLerp clamps, so segments below the fill are full, segments above it are
                // empty, and only the segment containing fillLevel is partial.
                segment.normalizedValue = Mathf.InverseLerp((float)i / segmentCount, (float)(i + 1) / segmentCount, fillLevel);
            }
            else
            {
                segment.gameObject.SetActive(false);
            }
        }
    }

    [Button(ButtonFlags.EditMode)]
    protected void RefreshTemplate()
    {
        float fill = FillLevel;
        // Index 0 stays as the template, and every other segment is destroyed and recloned so it
        // picks up edits made to the template.
        for (int i = 1; i < m_segments.Count; ++i)
        {
            DestroyImmediate(m_segments[i].gameObject);
            m_segments[i] = Instantiate(m_segments[0], m_segmentContainer);
        }

        FillLevel = fill;
    }

    [Button(ButtonFlags.EditMode)]
    protected void AddTemplate()
    {
        float fill = FillLevel;
        m_segments.Add(Instantiate(m_segments[0], m_segmentContainer));
        FillLevel = fill;
    }

    [Button(ButtonFlags.EditMode)]
    protected void RemoveTemplate()
    {
        float fill = FillLevel;
        if (m_segments.TryPop(out Slider slider))
        {
            DestroyImmediate(slider.gameObject);
            FillLevel = fill;
        }
    }
}
