/*
 * UI components that localize their texts through LocalizedBehaviour: a TextMeshPro label, a label
 * whose tooltip object opens on pointer hover, and a dropdown whose option names are localized
 * while their ids stay fixed for code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>Text element showing a localized string.</summary>
public class LocalizedUiText : LocalizedBehaviour
{
    [NotNull, SerializeField] private TMP_Text m_text;
    [SerializeField] private LocalizedString m_string = LocalizedString.Null;

    public TMP_Text Text => m_text;

    protected override void Localize(LocalizationProcessor handler)
    {
        // Stores the localized text in the field; a string with no text leaves the label's current
        // text untouched.
        handler.Process(ref m_string);
        if (m_text != null && m_string.HasText)
            m_text.text = m_string;
    }
}

/// <summary>Localized text of a tooltip, its object shown while the pointer is over this element.</summary>
public class LocalizedUiTooltip : LocalizedUiText, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField] private GameObject m_tooltip;

    /// <summary>
    /// Closing the tooltip on disable keeps it from staying open when the element hides while
    /// hovered.
    /// </summary>
    private void OnDisable() => SetVisible(false);

    private void SetVisible(bool visible)
    {
        if (m_tooltip != null)
            m_tooltip.SetActive(visible);
    }

    void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData) => SetVisible(true);
    void IPointerExitHandler.OnPointerExit(PointerEventData eventData) => SetVisible(false);
}

/// <summary>Dropdown whose options have localized names; each option keeps an id for the code.</summary>
public class LocalizedUiDropdown : LocalizedBehaviour
{
    [Serializable]
    public struct Option
    {
        public string Id;
        public LocalizedString Name;
    }

    [NotNull, SerializeField] private TMP_Dropdown m_dropdown;
    [SerializeField] private Option[] m_options = EmptyArray<Option>.Value;

    public TMP_Dropdown Dropdown => m_dropdown;
    public IReadOnlyList<Option> Options => m_options;

    protected override void Localize(LocalizationProcessor handler)
    {
        // Processes the array element by ref, because Option is a struct and a copy would lose the
        // localized text.
        for (int i = 0; i < m_options.Length; i++)
            handler.Process(ref m_options[i].Name);
        if (m_dropdown == null)
            return;
        // Rebuilding the options keeps the selected index, which is put back without raising the
        // change event.
        int value = m_dropdown.value;
        m_dropdown.options = m_options.Select(s => new TMP_Dropdown.OptionData(s.Name)).ToList();
        m_dropdown.SetValueWithoutNotify(value);
    }
}
