/*
 * Shows the binding text of one input action in a TMP text field, optionally placed into a
 * localized format string. The text or its container is hidden when the required schema isn't the
 * current hint schema, or when no binding exists and m_hideMissing is set. Refresh runs on enable
 * and again whenever text preprocessing notifies while the component is active. Registration
 * happens in Awake and is removed in OnDestroy.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Scripting;
using UnityEngine.UI;

/// <summary>
/// Retrieves a binding string from an Input System input action and applies it to a text field.
/// </summary>
public class InputBindingText : LocalizedBehaviour, ITextPreProcessingNotify
{
    [NotNull, SerializeField]
    private TMP_Text m_text;
    [SerializeField]
    private GameObject m_textContainer;
    [NotNull, SerializeField]
    private InputActionReference m_inputAction;

    [SerializeField]
    private bool m_singleBinding = true;
    [SerializeField]
    private bool m_shortBinding;

    [SerializeField]
    private bool m_hideMissing;

    /// <summary>
    /// Empty means any schema; otherwise it must match HintInputSchema, ignoring case.
    /// </summary>
    [SerializeField, Tooltip("Show hints only for specific schema")]
    private string m_requiredSchema;

    [SerializeField, LocalizedStringFormat(StringFormattingType.Text)]
    private LocalizedString m_format = LocalizedString.Empty;


    protected bool IsSchemaActive
    {
        get { return string.IsNullOrEmpty(m_requiredSchema) || m_requiredSchema.Equals(InputBindingTextPreprocessor.HintInputSchema, StringComparison.OrdinalIgnoreCase); }
    }


    /// <summary>
    /// Called when this component is being created.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        TextPreProcessing.AddNotify(this);
    }

    /// <summary>
    /// Called when this component is being destroyed.
    /// </summary>
    private void OnDestroy()
    {
        TextPreProcessing.RemoveNotify(this);
    }

    private void OnEnable()
    {
        Refresh();
    }

    private void Refresh()
    {
        if (IsSchemaActive && HasValidBinding(out string bindingText))
        {
            SetText(m_format, bindingText);
            SetVisible(true);
        }
        else
        {
            SetVisible(false);
        }
    }

    /// <summary>
    /// Toggles m_textContainer when set, otherwise the text's own GameObject.
    /// </summary>
    private void SetVisible(bool visible)
    {
        (m_textContainer != null ? m_textContainer : m_text.gameObject).SetActive(visible);
    }

    private bool HasValidBinding(out string text)
    {
        // m_singleBinding is passed negated as the first argument.
        var bind = InputBindingTextPreprocessor.Get(!m_singleBinding, m_shortBinding).GetBinding(m_inputAction);
        text = bind.Text;
        // With m_hideMissing false this is true even with no bindings, so whatever bind.Text holds
        // is still shown.
        return bind.Count > 0 || !m_hideMissing;
    }

    private void SetText(LocalizedString formatString, string bindingText)
    {
        // Without format text, the raw binding text is shown alone.
        if (formatString.HasText)
        {
            m_text.SetTextFormat(formatString.Text, bindingText);
        }
        else
        {
            m_text.SetTextValue(bindingText);
        }
    }

    protected override void Localize(LocalizationProcessor handler)
    {
        handler.Process(ref m_format);
    }

    void ITextPreProcessingNotify.Notify()
    {
        // Notifications while inactive are ignored; OnEnable refreshes on the next enable anyway.
        if (isActiveAndEnabled)
        {
            Refresh();
        }
    }
}
