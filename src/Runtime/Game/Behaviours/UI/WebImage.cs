/*
 * Loads a picture from a URL into a UI Image. Sprites are shared between all instances through a
 * static cache keyed by URL. SetImageURL disposes any pending request and clears the shown sprite.
 * It then either applies a cached sprite at once or starts a texture download. When that download
 * completes, its callback builds a sprite, caches it and applies it. Only the latest request per
 * instance is applied.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class WebImage : MonoBehaviour
{
    /// <summary>
    /// Keys ignore letter case, so URLs differing only in case share one sprite.
    /// </summary>
    private static Dictionary<string, Sprite> m_cache =
        new Dictionary<string, Sprite>(StringComparer.OrdinalIgnoreCase);

    [NotNull, SerializeField] private Image m_image;
    [SerializeField] private LayoutElement m_layout;

    private UnityWebRequest m_request;
    private Sprite m_sprite;
    public static Dictionary<string, Sprite> Cache => m_cache;

    private void OnDestroy()
    {
        if (m_request != null)
        {
            m_request.Dispose();
            m_request = null;
        }

        ClearSprite();
    }

    public void SetImageURL(string url)
    {
        if (m_request != null)
        {
            m_request.Dispose();
            m_request = null;
        }

        ClearSprite();

        // A null cached entry falls through to a fresh download.
        if (m_cache.TryGetValue(url, out Sprite sprite) && sprite != null)
        {
            SetSprite(sprite);
            return;
        }

        UnityWebRequest request = UnityWebRequest.Get(url);
        request.downloadHandler = new DownloadHandlerTexture();
        // The lambda captures this request so OnCompleted can check whether it is still the
        // current one.
        request.SendWebRequest().completed += op => OnCompleted(url, request);

        m_request = request;
    }

    private void OnCompleted(string url, UnityWebRequest request)
    {
        // A request replaced by a later SetImageURL call no longer matches m_request, so its
        // result is dropped.
        if (ReferenceEquals(request, m_request))
        {
            ClearSprite();

            if (request.result != UnityWebRequest.Result.Success)
            {
                m_request.Dispose();
                m_request = null;
                return;
            }

            Texture2D texture = ((DownloadHandlerTexture)request.downloadHandler).texture;
            texture.ignoreMipmapLimit = true;
            Vector2 size = new Vector2(texture.width, texture.height);
            // Pixels-per-unit equals the longer side, so a 200x100 texture becomes a 1x0.5 unit
            // sprite pivoted at its centre.
            SetSprite(Sprite.Create(texture, new Rect(Vector2.zero, size), new Vector2(0.5f, 0.5f),
                                    Mathf.Max(texture.width, texture.height)));

            m_cache[url] = m_sprite;

            // We're done, dispose of the request and make it null. We don't want to
            // keep it around since we only need the texture.
            m_request.Dispose();
            m_request = null;
        }
    }

    private void SetSprite(Sprite sprite)
    {
        m_sprite = sprite;
        m_image.overrideSprite = m_sprite;

        if (m_layout != null)
        {
            // The preferred layout size is the texture's size in pixels.
            m_layout.preferredWidth = sprite.texture.width;
            m_layout.preferredHeight = sprite.texture.height;
        }
    }

    private void ClearSprite()
    {
        // Only the displayed override is reset, and m_sprite keeps its last value.
        m_image.overrideSprite = null;
    }
}
