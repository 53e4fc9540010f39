/*
 * Plays an audio preview while a slider is adjusted. A press starts the clip looping, a release
 * stops the looping and may restart the clip, and value changes made without dragging play it once
 * if it is silent. Disabling stops playback and clears the drag state.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class SliderPreviewAudio : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    private UnityEngine.Events.UnityAction<float> m_valueChanged;
    
    [NotNull]
    [SerializeField]
    private Slider m_slider;
    [NotNull]
    [SerializeField]
    private AudioSource m_audioSource;

    /// <summary>
    /// The fraction of the clip that must have played before a release restarts it: with a 2 s clip
    /// and 0.4, a release after 0.8 s restarts, and an earlier one lets the clip finish.
    /// </summary>
    [SerializeField]
    [Range(0f, 1f)]
    private float m_restartOnUpCooldown = 0.4f;
    
    private bool m_isDragging;

    void Reset() {
        TryGetComponent(out m_slider);
        TryGetComponent(out m_audioSource);
    }

    void Awake()
    {
        m_valueChanged = OnValueChanged;

        // Keeps the preview audible while the AudioListener is paused.
        m_audioSource.ignoreListenerPause = true;
    }

    void OnEnable()
    {
        m_slider.onValueChanged.AddListener(m_valueChanged);
    }
    
    void OnDisable()
    {
        m_slider.onValueChanged.RemoveListener(m_valueChanged);

        m_audioSource.Stop();
        // Cleared here because a pointer-up may never arrive once the object is disabled.
        m_isDragging = false;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        // Have to set true because we might already be playing when another pointer is pressed
        m_isDragging = true;
        m_audioSource.loop = true;

        if (!m_audioSource.isPlaying)
            m_audioSource.Play();
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        m_isDragging = false;
        // Turning loop off lets the current pass end naturally unless the restart below fires.
        m_audioSource.loop = false;

        if (!m_audioSource.isPlaying || m_audioSource.time >= m_audioSource.clip.length * m_restartOnUpCooldown)
            m_audioSource.Play();
    }

    private void OnValueChanged(float arg0)
    {
        if (!m_isDragging && !m_audioSource.isPlaying)   // If value changed by other means, play only if not playing (to prevent loop delays)
        {
            m_audioSource.loop = false;
            m_audioSource.Play();
        }
    }
}
