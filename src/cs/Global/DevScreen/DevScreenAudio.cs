/*
 * Shows per-channel level meters and a coloured peak readout for the audio reaching the active
 * AudioListener. Update finds the listener and puts an AudioFilterMeasureVolume on its GameObject.
 * Each frame it then copies the filter's channel data, removes the effect of the global listener
 * volume and smooths each channel's LastMax into SmoothData. OnGUI draws one vertical meter per
 * smoothed channel. OnDisable removes the filter so the next enable searches again.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public class DevScreenAudio : MonoBehaviour
{
    /// <summary>
    /// The value at which a bar reaches full height: with 2, a level of 1 fills half the bar.
    /// </summary>
    [SerializeField] private float m_maxRange = 2;
    [SerializeField] private Vector2 m_barSize = new Vector2(15, 100);
    [NotNull, SerializeField] private Texture2D m_verticalVuMeter;

    private AudioListener m_listener;
    private AudioFilterMeasureVolume m_filter;
    /// <summary>
    /// Both arrays start empty, so no bars are drawn before the first Update fills them.
    /// </summary>
    private AudioFilterMeasureVolume.ChannelData[] m_data = EmptyArray<AudioFilterMeasureVolume.ChannelData>.Value;
    private SmoothData[] m_smoothData = EmptyArray<SmoothData>.Value;

    private void OnDisable()
    {
        if (m_filter != null)
            DestroyImmediate(m_filter);
        m_filter = null;
        m_listener = null;
    }

    private void OnGUI()
    {
        GUILayout.BeginArea(new Rect(0, 0, Screen.width, Screen.height));
        GUILayout.FlexibleSpace();
        GUILayout.BeginHorizontal();
        GUILayout.Space(5f);
        GUILayout.BeginVertical(GUI.skin.box);
        GUILayout.BeginHorizontal();

        float maxPeak = float.MinValue;
        for (int i = 0; i < m_smoothData.Length; ++i)
        {
            Rect position = GUILayoutUtility.GetRect(m_barSize.x, m_barSize.y, GUILayout.ExpandWidth(false));
            VerticalMeter(position, m_maxRange, m_smoothData[i].renderValue, m_smoothData[i].renderPeak, m_verticalVuMeter, Color.gray, Color.red);
            // Update resizes m_smoothData to match m_data, so the same index is valid in both
            // arrays.
            maxPeak = Mathf.Max(maxPeak, m_data[i].PeakValue);
        }

        GUILayout.EndHorizontal();

        Color c = GUI.color;
        // The hue runs from green (0.333) at a peak of 0.5 or less to red (0) at 1 or more. For
        // example, a peak of 0.75 gives hue 0.1665, which is yellow.
        GUI.color = Color.HSVToRGB(Mathf.Lerp(0.333f, 0, Mathf.InverseLerp(0.5f, 1f, maxPeak)), 1f, 1f);
        GUILayout.Label($"Peak {maxPeak,5:0.0}", DevOutput.Styles.Monospace);
        GUI.color = c;

        GUILayout.EndVertical();
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();
        GUILayout.Space(100);
        GUILayout.EndArea();
    }

    private void Update()
    {
        // The listener is searched for again whenever it is lost or disabled, and the filter on
        // the old listener is destroyed first.
        if (m_listener == null || !m_listener.isActiveAndEnabled)
        {
            if (m_filter != null)
            {
                Destroy(m_filter);
            }

            m_listener = FindFirstObjectByType<AudioListener>();
            if (m_listener != null)
            {
                m_filter = m_listener.gameObject.GetOrAddComponent<AudioFilterMeasureVolume>();
            }
        }

        if (m_filter != null)
        {
            m_filter.GetData(ref m_data);
            // Resizing keeps the smoothing state of channels that remain, and new channels start
            // from zero.
            Array.Resize(ref m_smoothData, m_data.Length);
            for (int i = 0; i < m_data.Length; ++i)
            {
                ref AudioFilterMeasureVolume.ChannelData value = ref m_data[i];
                // Scaling by 1/volume shows levels before the global listener volume, so volume
                // 0.5 gives a factor of 2. At volume 0 the factor is 0, which avoids dividing by
                // zero.
                value.Scale(AudioListener.volume > 0 ? 1f / AudioListener.volume : 0);
                Smooth(m_data[i].LastMax, ref m_smoothData[i]);
            }
        }
    }

    /// <summary>
    /// Falls ease toward the new value at 7 × dt. Example: last 0.8, new 0.2, dt 0.02 gives
    /// Lerp(0.8, 0.2, 0.14) = 0.716. Rises move only part way and become the new peak. Example:
    /// last 0.2, new 0.8 gives Lerp(0.8, 0.2, 0.04) = 0.776.
    /// </summary>
    private static void Smooth(float value, ref SmoothData data)
    {
        if (value <= data.lastValue)
        {
            value = Mathf.Lerp(data.lastValue, value, Time.smoothDeltaTime * 7);
        }
        else
        {
            value = Mathf.Lerp(value, data.lastValue, Time.smoothDeltaTime * 2);
            data.peakValue = value;
            data.peakValueTime = Time.realtimeSinceStartup;
        }

        data.renderValue = value;
        data.renderPeak = data.peakValue;
        data.lastValue = value;
    }

    /// <summary>
    /// Drawing happens only on Repaint, in three bottom-aligned layers inset one pixel from the
    /// rect: a solid overColor bar, the textured meter and a one-pixel peak line. Each height is at
    /// least 2 pixels. When GUI is disabled, the bar and the texture are drawn at half alpha.
    /// </summary>
    private void VerticalMeter(Rect position, float range, float value, float peak, Texture2D foregroundTexture, Color peakColor, Color overColor)
    {
        if (Event.current.type == EventType.Repaint)
        {
            Color savedColor = GUI.color;
            Color backgroundColor = Color.white;
            if (!GUI.enabled)
            {
                overColor.a *= 0.5f;
                backgroundColor.a *= 0.5f;
            }

            GUI.color = overColor;
            float over = Mathf.Max(2, (position.height - 2) * Math.Min(value / range, 1));
            GUI.DrawTexture(new Rect(position.x + 1, position.y + position.height - 1 - over, position.width - 2, over), Texture2D.whiteTexture);
            GUI.color = backgroundColor;
            float vu = Mathf.Max(2, (position.height - 2) * Math.Min(value, 1) / range);
            Rect vuPosition = new Rect(position.x + 1, position.y + position.height - 1 - vu, position.width - 2, vu);
            Rect vuTexCoords = new Rect(0, 0, 1, Math.Min(value, 1));
            GUI.DrawTextureWithTexCoords(vuPosition, foregroundTexture, vuTexCoords);
            GUI.color = peakColor;
            float peakVu = Mathf.Max(2, (position.height - 2) * Math.Min(peak / range, 1));
            GUI.DrawTexture(new Rect(position.x + 1, position.y + position.height - 1 - peakVu, position.width - 2, 1), Texture2D.whiteTexture);
            GUI.color = savedColor;
        }
    }

    private static float ToDecibels(float rmsValue)
    {
        // Levels are measured against a reference of 0.1: 0.1 gives 0 dB and 1 gives 20 dB. Zero
        // gives negative infinity from Log10, which the clamp turns into −160.
        return Mathf.Max(-160f, 20f * Mathf.Log10(rmsValue / 0.1f));
    }

    /// <summary>
    /// Per-channel state carried between frames by Smooth: the previous smoothed value, the held
    /// peak and its time, and the values handed to VerticalMeter.
    /// </summary>
    private struct SmoothData
    {
        public float lastValue;
        public float peakValue;
        public float peakValueTime;
        public float renderValue;
        public float renderPeak;
    }
}
