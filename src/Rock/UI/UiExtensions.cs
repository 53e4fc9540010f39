using UnityEngine;
using UnityEngine.UI;

public static class ScrollRectExtensions
{
    private static readonly Vector3[] m_corners = new Vector3[4];

    public static void ScrollTo(this ScrollRect scroll, Vector2 normalizedPosition) => scroll.normalizedPosition = normalizedPosition;

    /// <summary>Scrolls the content (anchored at its top) so that this many pixels of it are above the viewport.</summary>
    public static void ScrollToVertical(this ScrollRect scroll, float offset)
    {
        var content = scroll.content;
        float max = Mathf.Max(0f, content.rect.height - GetViewport(scroll).rect.height);
        content.anchoredPosition = new Vector2(content.anchoredPosition.x, Mathf.Clamp(offset, 0f, max));
    }

    /// <summary>Scrolls so that the element's top is at the top of the viewport.</summary>
    public static void ScrollToTop(this ScrollRect scroll, GameObject element) => scroll.ScrollToVertical(GetOffset(scroll, element, out _));

    /// <summary>Scrolls the least that shows the element with <paramref name="edgeOffset"/> around it; to the very top when the scroll would be less than <paramref name="topScroll"/>.</summary>
    public static void ScrollToView(this ScrollRect scroll, GameObject element, float edgeOffset, float topScroll)
    {
        float top = GetOffset(scroll, element, out float bottom) - edgeOffset;
        bottom += edgeOffset;
        float current = scroll.content.anchoredPosition.y;
        float height = GetViewport(scroll).rect.height;
        float target = top < current ? top : bottom > current + height ? bottom - height : current;
        scroll.ScrollToVertical(target < topScroll ? 0f : target);
    }

    private static RectTransform GetViewport(ScrollRect scroll) => scroll.viewport != null ? scroll.viewport : (RectTransform)scroll.transform;

    // Distances of the element's top and bottom edges below the top of the content.
    private static float GetOffset(ScrollRect scroll, GameObject element, out float bottom)
    {
        ((RectTransform)element.transform).GetWorldCorners(m_corners);
        var content = scroll.content;
        float contentTop = content.rect.yMax;
        bottom = contentTop - content.InverseTransformPoint(m_corners[0]).y;
        return contentTop - content.InverseTransformPoint(m_corners[1]).y;
    }
}

public static class ImageExtensions
{
    /// <summary>Draws the sprite on a plain quad: the tight sprite mesh, cut to the opaque part of the sprite it was made for, does not fit icons swapped at runtime.</summary>
    public static void DisableSpriteOptimizations(this Image image) => image.useSpriteMesh = false;
}
