using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Represents the lava source info.
/// </summary>
public class LavaSourceInfo : MonoBehaviour
{
    public LavaSourceKind Kind;
    public Slider Progress;


    private int m_lastCount = -1;
    private Text m_text;


    /// <summary>
    /// Called when the script instance is being loaded.
    /// </summary>
    private void Awake()
    {
        m_text = GetComponent<Text>();
    }

    /// <summary>
    /// Called every frame.
    /// </summary>
    private void Update()
    {
        int foundCount = 0;
        int activeCount = 0;
        foreach (var source in LavaSource.Instances)
        {
            if (source.Kind == Kind)
            {
                foundCount += 1;
                if (source.IsSourceActive)
                {
                    activeCount += 1;
                }
            }
        }

        // Update text
        if (m_text != null && m_lastCount != activeCount)
        {
            m_lastCount = activeCount;
            m_text.text = string.Format("{0} / {1}", foundCount - activeCount, foundCount);
        }

        // Update icon progress
        if (Progress != null)
        {
            Progress.normalizedValue = (foundCount - activeCount) / (float)foundCount;
        }
    }
}
