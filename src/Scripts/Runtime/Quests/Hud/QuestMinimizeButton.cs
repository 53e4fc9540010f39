/*
 * Moves the quest panel sideways when the toggle is minimized and swaps the button sprite. It also
 * updates the static IsQuestUiVisible flag, which QuestHudHelper checks before reporting any
 * highlight.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>Moves a target container by an offset when minimized</summary>
public class QuestMinimizeButton : MonoBehaviour
{
    /// <summary>
    /// The flag is static, so it is shared by all instances and the most recent call sets it.
    /// </summary>
    public static bool IsQuestUiVisible;

    [SerializeField, NotNull]
    private Toggle m_toggle;
    [SerializeField, NotNull]
    private Image m_imageTarget;
    [SerializeField, NotNull]
    private Sprite m_minimizeImage;
    [SerializeField, NotNull]
    private Sprite m_maximizeImage;
    [SerializeField, NotNull]
    private RectTransform m_moveContainer;
    [SerializeField]
    private float m_relativeOffset;
    [SerializeField]
    private float m_absoluteOffset;
    private UnityAction<bool> m_onValueChanged;

    /// <summary>Called when initializing object</summary>
    private void Awake()
    {
        // The delegate is cached so that RemoveListener in OnDisable removes the same instance
        // that was added.
        m_onValueChanged += OnValueChanged;
    }

    [Button(ButtonFlags.Button, null, null, 41)]
    private void Minimize()
    {
        OnValueChanged(true);
    }

    [Button(ButtonFlags.Button, null, null, 47)]
    private void Maximize()
    {
        OnValueChanged(false);
    }

    private void OnValueChanged(bool minimize)
    {
        m_imageTarget.sprite = ((!minimize) ? m_maximizeImage : m_minimizeImage);
        Vector2 anchoredPosition = m_moveContainer.anchoredPosition;
        // For example, with an absolute offset of 20, a relative offset of -1 and a width of 300,
        // the x position becomes -280.
        anchoredPosition.x = (minimize ? (m_absoluteOffset + m_relativeOffset * m_moveContainer.sizeDelta.x) : 0f);
        m_moveContainer.anchoredPosition = anchoredPosition;
        IsQuestUiVisible = !minimize;
    }

    private void OnEnable()
    {
        m_toggle.onValueChanged.AddListener(m_onValueChanged);
        // This applies the toggle's current state when the object is enabled, because no change
        // event fires for it.
        OnValueChanged(m_toggle.isOn);
    }

    private void OnDisable()
    {
        m_toggle.onValueChanged.RemoveListener(m_onValueChanged);
    }
}
