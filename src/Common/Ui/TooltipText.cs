/*
 * Shows a tooltip object with text while the pointer is over a UI element. Pointer enter and exit
 * call ShowTooltip and HideTooltip, which track whether it is shown. Refresh writes GetText into
 * the label and shows the object only for non-empty text. TooltipTextLazy overrides GetText to
 * build the text through a handler on demand, caching it until SetDirty.
 */
using System;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>Tooltip of a UI element: its tooltip object shows the text while the pointer is over the element.</summary>
public class TooltipText : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField, TextArea] private string m_text;
    [SerializeField, Tooltip("Shown while the pointer is over this element")] private GameObject m_tooltip;
    [SerializeField, Tooltip("Text of the tooltip")] private TMP_Text m_label;

    private bool m_isActive;

    public bool IsActive => m_isActive;

    public string Text
    {
        get => m_text;
        set
        {
            m_text = value;
            // Only a shown tooltip is refreshed; a hidden one reads the new text when it next
            // opens.
            if (m_isActive)
                Refresh();
        }
    }

    public void SetText(string text) => Text = text;

    public void SetText(StringBuilder text) => Text = text.ToString();

    public void ShowTooltip()
    {
        m_isActive = true;
        Refresh();
    }

    public void HideTooltip()
    {
        m_isActive = false;
        if (m_tooltip != null)
            m_tooltip.SetActive(false);
    }

    /// <summary>The text shown when the tooltip opens.</summary>
    protected virtual string GetText() => m_text;

    protected void Refresh()
    {
        var text = GetText();
        if (m_label != null)
            m_label.text = text;
        // An empty or null text keeps the tooltip object hidden even while hovered.
        if (m_tooltip != null)
            m_tooltip.SetActive(!string.IsNullOrEmpty(text));
    }

    protected virtual void OnDisable() => HideTooltip();

    void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData) => ShowTooltip();

    void IPointerExitHandler.OnPointerExit(PointerEventData eventData) => HideTooltip();
}

/// <summary>Tooltip whose text is written by a handler only when it shows, and again after SetDirty while it shows.</summary>
public class TooltipTextLazy : TooltipText
{
    private readonly StringBuilder m_builder = new StringBuilder(256);
    private Action<StringBuilder> m_handler;
    private string m_cached;

    public void SetHandler(Action<StringBuilder> handler)
    {
        m_handler = handler;
        SetDirty();
    }

    public void SetDirty()
    {
        m_cached = null;
        if (IsActive)
            Refresh();
    }

    protected override string GetText()
    {
        // The builder is reused for each build. An empty result is cached as an empty string, so
        // the base text is used only when there is no handler.
        if (m_cached == null && m_handler != null)
        {
            m_handler(m_builder.Clear());
            m_cached = m_builder.ToString();
        }
        return m_cached ?? base.GetText();
    }
}
