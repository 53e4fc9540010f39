/*
 * Writes a slider's value, scaled by a multiplier and passed through a format string, into a
 * TextMeshPro label, also in edit mode. While enabled it listens to onValueChanged and skips the
 * rewrite when the value equals the last one written.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Serialization;

[RequireComponent(typeof(Slider))]
[ExecuteAlways]
public class SliderTextValue : MonoBehaviour
{
    public Slider Slider => m_slider;
    public TextMeshProUGUI Text => m_text;

    public string Format => m_format;
    public float ValueMultiplier => m_valueMultiplier;

    [NotNull]
    [FormerlySerializedAs("Format")]
    [SerializeField]
    private string m_format = "{0}";

    /// <summary>
    /// FormerlySerializedAs keeps values saved under the old field name.
    /// </summary>
    [FormerlySerializedAs("ValueMultiplier")]
    [SerializeField]
    public float m_valueMultiplier = 1;

    [NotNull]
    [SerializeField]
    private Slider m_slider;
    [NotNull]
    [SerializeField]
    [FormerlySerializedAs("TextMesh")]
    private TextMeshProUGUI m_text;

    private UnityEngine.Events.UnityAction<float> m_onValueChanged;
    
    private float m_lastValue;

    public SliderTextValue() {
        // The delegate is built once, so the same instance is added and removed.
        m_onValueChanged = value => UpdateText(value);
    }

    private void Reset() {
        TryGetComponent(out m_slider);
        m_text = GetComponentInChildren<TextMeshProUGUI>();
    }

    private void OnEnable() {
        m_slider.onValueChanged?.AddListener(m_onValueChanged);

        // Forced so the label is written on enable even when the value equals m_lastValue, e.g.
        // the initial 0.
        UpdateText(m_slider.value, true);
    }

    private void OnDisable() {
        m_slider.onValueChanged?.RemoveListener(m_onValueChanged);
    }

    private void UpdateText(float value, bool force = false) {
        if (m_lastValue != value || force) {
            m_lastValue = value;

            // E.g. a value of 0.25 with a multiplier of 100 passes 25 to the format.
            m_text.SetTextFormat(m_format, value * m_valueMultiplier);
        }
    }
}
