/*
 * Plays UI sounds through UiAudioManager when the pointer enters this object, presses on it and
 * releases it, as long as AudioEnabled is true. An enter that arrives on the same frame as an exit
 * is muted, so moving the pointer straight from one element to an overlapping one does not replay
 * the enter sound.
 */
using Rock.Animations;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ButtonAudio : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
{
    [SerializeField]
    [Tooltip("Object which must be enabled to play audio")]
    private Object m_requiredObject;

    private Selectable m_selectable;
    /// <summary>
    /// Frame of the latest pointer exit, which OnPointerEnter compares with Time.frameCount.
    /// </summary>
    private int m_exitFrame;

    [Validate("ButtonAudio should not be used on slider, SliderAudio should be used")]
    protected bool ValidateNotSlider => !gameObject.TryGetComponent(out Slider _);

    /// <summary>
    /// If a required object is assigned, its GetActive result alone decides; otherwise audio plays
    /// when there is no Selectable or the Selectable is interactable.
    /// </summary>
    public bool AudioEnabled => m_requiredObject
        ? m_requiredObject.GetActive()
        : m_selectable == null || m_selectable.interactable;

    private void Awake()
    {
        m_selectable = GetComponent<Selectable>();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (AudioEnabled && m_exitFrame != Time.frameCount)
        {
            UiAudioManager.Play(UiAudioManager.Definition.ButtonEnter, 1f);
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        m_exitFrame = Time.frameCount;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (AudioEnabled)
        {
            UiAudioManager.Play(UiAudioManager.Definition.ButtonDown, 1f);
        }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (AudioEnabled)
        {
            UiAudioManager.Play(UiAudioManager.Definition.ButtonUp, 1f);
        }
    }
}
