using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

/// <summary>
/// Integration of <see cref="SpriteRenderer"/> into Unity UI. Allows setting size of sprite renderer with
/// standard Unity <see cref="RectTransform"/>. Size is set by scaling.
/// </summary>
[ExecuteAlways]
[RequireComponent(typeof(SpriteRenderer), typeof(RectTransform))]
public class SpriteRendererRect : UIBehaviour
{
    [NotNull]
    [SerializeField]
    private SpriteRenderer m_spriteRenderer;

    [SerializeField]
    private bool m_preserveAspect;

    private UnityAction<SpriteRenderer> m_callback;

    public SpriteRenderer SpriteRenderer => m_spriteRenderer;
    
    protected override void Awake()
    {
        if (m_spriteRenderer == null)
        {
            TryGetComponent(out m_spriteRenderer);
        }
        
        base.Awake();

        m_callback = x => UpdateScale();
        m_spriteRenderer.RegisterSpriteChangeCallback(m_callback);
    }

    protected override void OnDestroy()
    {
        m_spriteRenderer.UnregisterSpriteChangeCallback(m_callback);
        base.OnDestroy();
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        UpdateScale();
    }

    protected override void OnTransformParentChanged()
    {
        base.OnTransformParentChanged();
        UpdateScale();
    }

    protected override void OnRectTransformDimensionsChange()
    {
        base.OnRectTransformDimensionsChange();
        UpdateScale();
    }

    private void UpdateScale()
    {
        RectTransform rectTransform = transform as RectTransform;
        if (rectTransform != null && m_spriteRenderer != null && m_spriteRenderer.sprite != null)
        {
            Vector2 scale = rectTransform.rect.size / (Vector2) m_spriteRenderer.sprite.bounds.size;
            
            // Sprite size is already included in the scale in different draw modes.
            if (m_spriteRenderer.drawMode != SpriteDrawMode.Simple)
            {
                scale /= m_spriteRenderer.size;
            }

            if (m_preserveAspect)
            {
                scale = Vector2.one * Math.Min(scale.x, scale.y);
            }
            
            transform.localScale = new Vector3(scale.x, scale.y, transform.localScale.z);
        }
    }
}
