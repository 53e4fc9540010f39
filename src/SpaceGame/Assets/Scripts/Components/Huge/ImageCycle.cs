/*
 * Steps an Image through a sprite array without wrapping, and turns the previous/next controls off
 * at the first and last sprite. The current index is found from the sprite shown, so enabling
 * re-syncs the controls.
 */
using UnityEngine;
using UnityEngine.UI;

public class ImageCycle : MonoBehaviour
{
    public Image Target;
    public Sprite[] Sprites;
    public Selectable[] NextElements;
    public Selectable[] PreviousElements;

    private void OnEnable()
    {
        SelectOffset(0);
    }

    public void Next()
    {
        SelectOffset(1);
    }

    public void Previous()
    {
        SelectOffset(-1);
    }

    public void SelectOffset(int offset)
    {
        var index = System.Array.IndexOf(Sprites, Target.sprite);
        // A sprite not in the array restarts at 0. Otherwise the index is clamped: with 3 sprites
        // at index 2, Next stays at 2 and the next controls are disabled.
        Select(index < 0 ? 0 : Mathf.Clamp(index + offset, 0, Sprites.Length - 1));
    }

    public void Select(int index)
    {
        // -1 selects the last sprite.
        if (index == -1)
        {
            index = Sprites.Length - 1;
        }

        Target.sprite = Sprites[index];
        EnableElements(PreviousElements, index > 0);
        EnableElements(NextElements, index < Sprites.Length - 1);
    }

    private void EnableElements(Selectable[] elements, bool enable)
    {
        foreach (var e in elements)
        {
            e.interactable = enable;
        }
    }
}
