/*
 * Shows the binding texts of up to four input actions, which are placed into format slots 0 to 3
 * of a localized string. A null action adds empty text and never makes the result invalid. The
 * text or its container is hidden when the schema doesn't match, or when m_hideMissing is set and
 * any given action has no binding. Refresh runs on enable and on text preprocessing notifications
 * while active.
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
public class InputMultiBindingText : LocalizedBehaviour, ITextPreProcessingNotify
{
    [NotNull, SerializeField]
    private TMP_Text m_text;
    [SerializeField]
    private GameObject m_textContainer;
    /// <summary>
    /// Only indexes 0 to 3 are read; each is fetched with At and handed to TryGetValidBinding,
    /// which handles a null action.
    /// </summary>
    [NotNull, SerializeField]
    private InputActionReference[] m_inputActions;

    [SerializeField]
    private bool m_singleBinding = true;
    [SerializeField]
    private bool m_shortBinding;

    [SerializeField]
    private bool m_hideMissing = false;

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
        if (IsSchemaActive && HasValidBinding(out var bindingText))
        {
            SetText(m_format, bindingText);
            SetVisible(true);
        }
        else
        {
            SetVisible(false);
        }
    }

    private void SetVisible(bool visible)
    {
        (m_textContainer != null ? m_textContainer : m_text.gameObject).SetActive(visible);
    }

    private bool HasValidBinding(out BindStrings texts)
    {
        bool valid = true;
        // &= is used instead of && so all four calls run and every field of texts gets assigned.
        valid &= TryGetValidBinding(m_inputActions.At(0), out texts.Text0);
        valid &= TryGetValidBinding(m_inputActions.At(1), out texts.Text1);
        valid &= TryGetValidBinding(m_inputActions.At(2), out texts.Text2);
        valid &= TryGetValidBinding(m_inputActions.At(3), out texts.Text3);
        // For example, if action 0 is bound and action 1 is unbound with m_hideMissing true, this
        // returns false and the text is hidden.
        return valid || !m_hideMissing;
    }

    private bool TryGetValidBinding(InputActionReference action, out string text)
    {
        // A null action counts as valid with empty text, so unused slots don't hide the hint.
        if (action == null)
        {
            text = string.Empty;
            return true;
        }
        var bind = InputBindingTextPreprocessor.Get(!m_singleBinding, m_shortBinding).GetBinding(action);
        text = bind.Text;
        return bind.Count > 0;
    }

    private void SetText(LocalizedString formatString, BindStrings texts)
    {
        if (formatString.HasText)
        {
            m_text.SetTextFormat(formatString.Text, texts.Text0, texts.Text1, texts.Text2, texts.Text3);
        }
        else
        {
            // Without a format, only the first action's text is shown.
            m_text.SetTextValue(texts.Text0);
        }
    }

    protected override void Localize(LocalizationProcessor handler)
    {
        handler.Process(ref m_format);
    }

    void ITextPreProcessingNotify.Notify()
    {
        if (isActiveAndEnabled)
        {
            Refresh();
        }
    }

    /// <summary>
    /// Holds one binding text per format slot, 0 to 3.
    /// </summary>
    private struct BindStrings {
        public string Text0;
        public string Text1;
        public string Text2;
        public string Text3;
    }
}
