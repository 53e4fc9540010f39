// Stand-in for TextMeshPro controls (TMP_InputField, TMP_Dropdown): they hold their text, options and value and raise their events;
// an input field is edited between its activation (select) and deactivation (deselect).
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable
    {
        public enum ContentType { Standard, IntegerNumber = 2, DecimalNumber = 3, EmailAddress = 6, Password = 7 }
        public enum LineType { SingleLine }
        public delegate char OnValidateInput(string text, int charIndex, char addedChar);
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }

        [SerializeField] protected string m_Text = string.Empty;
        [SerializeField] protected TMP_Text m_TextComponent;
        bool m_Focused;

        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public SubmitEvent onEndEdit = new SubmitEvent();
        public SubmitEvent onSubmit = new SubmitEvent();
        public OnValidateInput onValidateInput;

        public TMP_Text textComponent { get => m_TextComponent; set => m_TextComponent = value; }
        public ContentType contentType { get; set; }
        public LineType lineType { get; set; }
        public bool multiLine => lineType != LineType.SingleLine;
        public int characterLimit { get; set; }
        public bool isFocused => m_Focused;
        /// <summary>
        /// Always false in this stub; Unity sets it when editing ends through the cancel key, such
        /// as Escape.
        /// </summary>
        public bool wasCanceled => false;
        public int caretPosition { get; set; }

        public string text { get => m_Text; set => SetText(value); }
        public void SetTextWithoutNotify(string input) => SetText(input, false);

        void SetText(string value, bool sendCallback = true)
        {
            value ??= string.Empty;
            if (characterLimit > 0 && value.Length > characterLimit) value = value.Substring(0, characterLimit);
            if (m_Text == value) return;
            m_Text = value;
            caretPosition = Math.Min(caretPosition, value.Length);
            if (m_TextComponent != null) m_TextComponent.text = contentType == ContentType.Password ? new string('*', value.Length) : value;
            if (sendCallback) onValueChanged.Invoke(m_Text);
        }

        public void ActivateInputField()
        {
            // Focus is gained at once here; Unity's input field only marks itself to activate and
            // becomes focused on its next update.
            if (m_Focused || !IsInteractable()) return;
            m_Focused = true;
        }

        public void DeactivateInputField(bool clearSelection = false)
        {
            if (!m_Focused) return;
            m_Focused = false;
            onEndEdit.Invoke(m_Text);
        }

        public override void OnSelect(BaseEventData eventData) { base.OnSelect(eventData); ActivateInputField(); }
        public override void OnDeselect(BaseEventData eventData) { DeactivateInputField(); base.OnDeselect(eventData); }
    }

    public class TMP_Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            [SerializeField] string m_Text;
            public string text { get => m_Text; set => m_Text = value; }
            public OptionData(string text) { this.text = text; }
        }

        [Serializable] public class DropdownEvent : UnityEvent<int> { }

        [SerializeField] TMP_Text m_CaptionText;
        [SerializeField] int m_Value;
        [SerializeField] List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] DropdownEvent m_OnValueChanged = new DropdownEvent();

        public List<OptionData> options { get => m_Options; set { m_Options = value; RefreshShownValue(); } }
        public DropdownEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        public int value { get => m_Value; set => Set(value); }
        public void SetValueWithoutNotify(int input) => Set(input, false);

        void Set(int value, bool sendCallback = true)
        {
            if (value == m_Value || m_Options.Count == 0) return;
            m_Value = Mathf.Clamp(value, 0, m_Options.Count - 1);
            RefreshShownValue();
            if (sendCallback) m_OnValueChanged.Invoke(m_Value);
        }

        public void RefreshShownValue()
        {
            var data = m_Value >= 0 && m_Value < m_Options.Count ? m_Options[m_Value] : null;
            if (m_CaptionText != null) m_CaptionText.text = data?.text ?? string.Empty;
        }

        public void AddOptions(List<string> options) { foreach (var o in options) m_Options.Add(new OptionData(o)); RefreshShownValue(); }
        public void ClearOptions() { m_Options.Clear(); m_Value = 0; RefreshShownValue(); }
    }
}
