/*
 * Each frame, scrolls the scrollbar by held down-minus-up input, scaled by frame time and how much
 * content is visible.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;

public class ScrollbarHotkey : MonoBehaviour
{
    [NotNull]
    [SerializeField]
    private Scrollbar m_scroll;

    [SerializeField]
    private float m_speed = 1f;

    [NotNull]
    [SerializeField]
    private InputActionReference m_scrollDown;
    [NotNull]
    [SerializeField]
    private InputActionReference m_scrollUp;

    private void Update() {
        float input =
            m_scrollDown.action.ReadValue<float>() -
            m_scrollUp.action.ReadValue<float>();

        // Also prevents dividing by zero below.
        if (m_scroll.size >= 1f) return;
        // Dividing by 1 - size: with size 0.5 and input 1, value moves 2 × speed per second.
        m_scroll.value -= input / (1 - m_scroll.size) * m_speed * Time.deltaTime;
    }
}
