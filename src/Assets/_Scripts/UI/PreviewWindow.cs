/*
 * Side-by-side comparison of two textures with a divider that follows the mouse. The left image is
 * stretched from the left edge up to the cursor and shows only that fraction of its texture, so
 * the right image shows beyond it.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PreviewWindow : MonoBehaviour
{
    [NotNull, SerializeField] private RawImage m_left;
    [NotNull, SerializeField] private RawImage m_right;
    [NotNull, SerializeField] private TextMeshProUGUI m_leftText;
    [NotNull, SerializeField] private TextMeshProUGUI m_rightText;

    public Texture Left { get => m_left.texture; set => m_left.texture = value; }
    public Texture Right { get => m_right.texture; set => m_right.texture = value; }
    public string LeftText { get => m_leftText.text; set => m_leftText.text = value; }
    public string RightText { get => m_rightText.text; set => m_rightText.text = value; }

    private Canvas m_canvas;
    private List<RaycastResult> m_tmp = new List<RaycastResult>();

    void Update()
    {
        if (m_canvas == null)
        {
            m_canvas = GetComponentInParent<Canvas>();
        }

        var rt = (RectTransform)transform;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(rt, Input.mousePosition, m_canvas.worldCamera, out var localPos);

        // For example, a cursor at the horizontal middle of the window gives 0.5, so the left
        // image covers half the width and shows the left half of its texture. Positions outside
        // the window are clamped to 0 or 1.
        float sepX = Mathf.Clamp01(Mathf.InverseLerp(rt.rect.xMin, rt.rect.xMax, localPos.x));
        m_left.rectTransform.anchorMax = new Vector2(sepX, m_left.rectTransform.anchorMax.y);
        m_left.uvRect = new Rect(0.0f, 0.0f, sepX, 1.0f);
    }
}
