/*
 * Plays UI sounds when the pointer enters, presses or releases a slider on the same GameObject,
 * and when its value changes. Each kind of sound is gated by a flag mask. Value-change sounds pass
 * a relative cooldown of 0.9 to UiAudioManager. The exit frame is stored so that an enter in the
 * same frame as an exit is ignored.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class SliderAudio : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
{
    private Slider m_slider;

    private UnityEngine.Events.UnityAction<float> m_valueChanged;

    [SerializeField]
    private Flags m_playFlags = (Flags)(-1);

    private int m_exitFrame;

    [System.Flags]
    public enum Flags
    {
        None = 0,

        Enter = 1,
        Down = 2,
        Up = 4,
        ValueChanged = 8,
    }

    void Awake()
    {
        // Expects a Slider on the same GameObject; without one, OnEnable fails on the null field.
        m_slider = GetComponent<UnityEngine.UI.Slider>();

        // The delegate is created once and reused, so the same instance is added and removed.
        m_valueChanged = OnValueChanged;
    }

    void OnEnable()
    {
        m_slider.onValueChanged.AddListener(m_valueChanged);
    }
    
    void OnDisable()
    {
        m_slider.onValueChanged.RemoveListener(m_valueChanged);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
		// Because of the tooltip, we might get called by mouse change, we want just the pointer on slider, not the tooltip
		if (m_exitFrame != UnityEngine.Time.frameCount)
			Play(UiAudioManager.Definition.SliderEnter, Flags.Enter);
    }
    
    public void OnPointerExit(PointerEventData eventData)
    {
		m_exitFrame = UnityEngine.Time.frameCount;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
		Play(UiAudioManager.Definition.SliderDown, Flags.Down);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        Play(UiAudioManager.Definition.SliderUp, Flags.Up);
    }

    private void OnValueChanged(float arg0)
    {
        Play(UiAudioManager.Definition.SliderValueChanged, Flags.ValueChanged, 0.9f);
    }

    private void Play(AudioClip clip, Flags flag)
    {
        // Every bit of flag must be set in the mask: e.g. mask Enter|Up is 5, and for Down 5&2 is
        // 0, which is not 2, so nothing plays.
        if ((m_playFlags & flag) == flag)
            UiAudioManager.Play(clip, 1f);
    }

    private void Play(AudioClip clip, Flags flag, float relativeCooldown)
    {
        if ((m_playFlags & flag) == flag)
            UiAudioManager.Play(clip, 1f, relativeCooldown);
    }
}
