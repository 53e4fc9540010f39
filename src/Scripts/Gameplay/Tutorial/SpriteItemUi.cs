using UnityEngine;
using UnityEngine.UI;

/// <summary>Element of a UI list of sprites (the tutorial images).</summary>
public class SpriteItemUi : ItemElement<Sprite>
{
    [NotNull, SerializeField] private Image m_image;

    public override void SetData(in Sprite data)
    {
        m_image.sprite = data;
        m_image.enabled = data != null;
    }
}
