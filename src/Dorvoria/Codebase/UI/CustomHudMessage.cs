using UnityEngine;

/// <summary>
///   Displays one of two messages based on active input.
/// </summary>
public class CustomHudMessage : MonoBehaviour
{
    [SerializeField]
    [NotNull]
    private HudMessageAsset m_noticeKeyboard;
    [SerializeField]
    [NotNull]
    private HudMessageAsset m_noticeGamepad;

    private void OnEnable()
    {
        ShowMessage();
    }

    public void ShowMessage()
    {
        // Picked once per call; any hint mode other than Controller falls back to the keyboard
        // notice.
        HudNotices.Add(InputBindingTextPreprocessor.GlobalHintMode == InputHintMode.Controller
            ? m_noticeGamepad
            : m_noticeKeyboard);
    }
}
