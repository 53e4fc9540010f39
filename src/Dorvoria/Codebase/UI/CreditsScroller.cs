/*
 * Scrolls a credits RectTransform upward at Speed pixels per second. It uses unscaled time, so the
 * scroll is not affected by Time.timeScale. Each enable resets the scroll to StartingOffset.
 * Depending on the two flags, it closes the enclosing UiScreen at the end of the scroll or on any
 * key press.
 */
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(RectTransform))]
public class CreditsScroller : UIBehaviour
{
    [Tooltip("Scroll speed in pixels per second")]
    public float Speed = 20f;
    [Tooltip("Closes credits when scrolled to end")]
    public bool CloseOnEnd = true;
    [Tooltip("Closes credits when any key is pressed")]
    public bool CloseOnKey = true;
    public float StartingOffset = 20f;

    private RectTransform m_rect;

    protected override void Awake()
    {
        m_rect = GetComponent<RectTransform>();
    }

    protected override void OnEnable()
    {
        m_rect.anchoredPosition = new Vector2(m_rect.anchoredPosition.x, StartingOffset);
    }

    private void Update()
    {
        m_rect.anchoredPosition = new Vector2(
            m_rect.anchoredPosition.x,
            m_rect.anchoredPosition.y + Speed * Time.unscaledDeltaTime);

        var parentHeight = ((RectTransform)m_rect.parent).rect.height;

        // The end is reached once the offset exceeds parent height plus own height. Example: with
        // a 1080 parent and 3000 of content, the screen closes past y 4080.
        if (CloseOnEnd && m_rect.anchoredPosition.y > parentHeight + m_rect.rect.height)
        {
            Close();
        }
        if (CloseOnKey && Input.anyKeyDown)
        {
            Close();
        }
    }

    private void Close()
    {
        GetComponentInParent<UiScreen>().CloseScreen();
    }
}
