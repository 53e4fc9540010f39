/*
 * Shows the local player's logo on whichever of a SpriteRenderer, Image or RawImage is present,
 * and restores the default sprite on disable.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Like <see cref="UserLogo" />, but works on object that are enabled right away instead of on enable.
/// Used on splash screen
/// </summary>
public class UserLogoFixed : MonoBehaviour
{
    SpriteRenderer m_renderer;
    Image m_image;
    RawImage m_rawImage;
    Sprite m_defaultLogo;

    /// <summary>
    /// The static LocalPlayerLogo is read on every access, falling back to the default captured at
    /// Awake.
    /// </summary>
    public Sprite Sprite => LocalPlayerLogo.Sprite != null ? LocalPlayerLogo.Sprite : m_defaultLogo;

    void Awake()
    {
        TryGetComponent(out m_renderer);
        TryGetComponent(out m_image);
        TryGetComponent(out m_rawImage);
        // With neither a renderer nor an Image the default is null, so disabling clears every
        // target.
        m_defaultLogo = m_renderer != null ? m_renderer.sprite : (m_image != null ? m_image.sprite : null);
    }

    void OnEnable()
    {
        SetLogo(Sprite);
    }

    void OnDisable()
    {
        SetLogo(m_defaultLogo);
    }

    void SetLogo(Sprite logo)
    {
        if (m_renderer != null)
        {
            m_renderer.sprite = logo;
        }
        if (m_image != null)
        {
            m_image.overrideSprite = logo;
        }
        if (m_rawImage != null)
        {
            // The RawImage receives the sprite's whole texture, not just the sprite's own
            // rectangle within it.
            m_rawImage.texture = logo != null ? logo.texture : null;
        }
    }

    [Button]
    public void Refresh() => LocalPlayerLogo.Reload();
}
