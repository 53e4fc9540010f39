using UnityEngine;

// Resizing rectangles around their centre.
public static class RectExtensions
{
    // Grows the rect by the amount on every side (shrinks it when negative).
    public static Rect Inflate(this Rect rect, float amount) => new Rect(rect.x - amount, rect.y - amount, rect.width + 2f * amount, rect.height + 2f * amount);

    public static Rect Scale(this Rect rect, float scale) => Resize(rect, rect.size * scale);

    // Moves the size towards a square of the shorter side: 0 keeps the rect, 1 makes it square.
    public static Rect Squarify(this Rect rect, float amount) => Resize(rect, Vector2.Lerp(rect.size, Vector2.one * Mathf.Min(rect.width, rect.height), amount));

    private static Rect Resize(Rect rect, Vector2 size) => new Rect(rect.center - size * 0.5f, size);
}
