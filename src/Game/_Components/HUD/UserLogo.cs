/*
 * Shows the logo from the nearest parent DrillshipLogo on a SpriteRenderer or an Image. It falls
 * back to the sprite the component had at Awake. It follows logo changes while enabled and
 * restores the default sprite when disabled.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UserLogo : MonoBehaviour
{
    SpriteRenderer m_renderer;
    Image m_image;
    Sprite m_defaultLogo;
    DrillshipLogo m_logo;
    Action m_logoChanged;

    /// <summary>
    /// Falls back to the default sprite when there is no parent logo or when that logo has no
    /// sprite.
    /// </summary>
    public Sprite Sprite => m_logo != null && m_logo.Sprite != null ? m_logo.Sprite : m_defaultLogo;

    void Awake()
    {
        m_logoChanged = OnLogoChanged;
        TryGetComponent(out m_renderer);
        TryGetComponent(out m_image);
        // The default is taken from the renderer when one is present, otherwise from the Image.
        m_defaultLogo = m_renderer != null ? m_renderer.sprite : m_image.sprite;
        m_logo = GetComponentInParent<DrillshipLogo>();
    }

    void OnEnable()
    {
        // Without a parent logo, nothing is subscribed and the sprite is left as it is.
        if (m_logo != null)
        {
            m_logo.Changed += m_logoChanged;
            SetLogo(Sprite);
        }
    }

    void OnDisable()
    {
        if (m_logo != null)
        {
            m_logo.Changed -= m_logoChanged;
            SetLogo(m_defaultLogo);
        }
    }

    void OnLogoChanged() =>
        SetLogo(Sprite);

    void SetLogo(Sprite logo)
    {
        if (m_renderer != null)
        {
            m_renderer.sprite = logo;
        }
        if (m_image != null)
        {
            // overrideSprite leaves the Image's own sprite untouched, so the default stays
            // available.
            m_image.overrideSprite = logo;
        }
    }

    [Button]
    public void Refresh() => LocalPlayerLogo.Reload();
}
