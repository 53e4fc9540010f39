// Stand-in for TextMeshPro text (TMP_Text, TextMeshProUGUI, TextMeshPro, TMP_TextInfo, TMP_TextUtilities, TMP_Settings): holds the text,
// parses its tags and links and formats SetText arguments; nothing is drawn, so no point is ever over a link.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public interface ITextPreprocessor { string PreprocessText(string text); }

    public struct TMP_LinkInfo
    {
        public int linkTextfirstCharacterIndex;
        public int linkTextLength;
        internal string m_LinkId;
        public string GetLinkID() => m_LinkId ?? string.Empty;
    }

    public struct TMP_CharacterInfo
    {
        public int materialReferenceIndex;
        public int vertexIndex;
        public bool isVisible;
    }

    public struct TMP_MeshInfo
    {
        public Color32[] colors32;
    }

    public class TMP_TextInfo
    {
        readonly TMP_Text m_TextComponent;
        public int characterCount;
        public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[0];
        public TMP_LinkInfo[] linkInfo = new TMP_LinkInfo[0];
        public TMP_MeshInfo[] meshInfo = { new TMP_MeshInfo { colors32 = new Color32[0] } };

        internal TMP_TextInfo(TMP_Text textComponent) { m_TextComponent = textComponent; }

        static readonly Regex s_Tag = new Regex(@"<(/?)([a-zA-Z#][^<>=]*)(?:=""?([^<>""]*)""?)?>");

        // Rich-text tags take no characters; <link="id">...</link> spans become linkInfo; each visible character owns 4 vertex colours.
        internal void Parse(string text)
        {
            var chars = new List<TMP_CharacterInfo>();
            var links = new List<TMP_LinkInfo>();
            var open = new Stack<TMP_LinkInfo>();
            int pos = 0, visible = 0;
            void AddChars(int end)
            {
                for (; pos < end; pos++)
                {
                    bool isVisible = !char.IsWhiteSpace(text[pos]);
                    chars.Add(new TMP_CharacterInfo { isVisible = isVisible, vertexIndex = isVisible ? 4 * visible++ : 0 });
                }
            }
            foreach (Match m in s_Tag.Matches(text))
            {
                AddChars(m.Index);
                pos = m.Index + m.Length;
                if (!string.Equals(m.Groups[2].Value.Trim(), "link", StringComparison.OrdinalIgnoreCase)) continue;
                if (m.Groups[1].Value.Length == 0) open.Push(new TMP_LinkInfo { m_LinkId = m.Groups[3].Value, linkTextfirstCharacterIndex = chars.Count });
                else if (open.Count > 0)
                {
                    var link = open.Pop();
                    link.linkTextLength = chars.Count - link.linkTextfirstCharacterIndex;
                    links.Add(link);
                }
            }
            AddChars(text.Length);
            characterInfo = chars.ToArray();
            characterCount = characterInfo.Length;
            linkInfo = links.ToArray();
            var colors = new Color32[4 * visible];
            // Every vertex takes the component colour; in Unity the vertex colours also follow
            // <color> tags and gradients.
            for (int i = 0; i < colors.Length; i++) colors[i] = m_TextComponent.color;
            meshInfo = new[] { new TMP_MeshInfo { colors32 = colors } };
        }
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = string.Empty;
        TMP_TextInfo m_TextInfo;
        string m_ParsedFor;

        public virtual string text
        {
            get => m_text;
            set => m_text = value ?? string.Empty;
        }
        public ITextPreprocessor textPreprocessor { get; set; }

        public TMP_TextInfo textInfo
        {
            get
            {
                if (m_TextInfo == null) m_TextInfo = new TMP_TextInfo(this);
                // Text info is rebuilt on read whenever the preprocessed text differs from the
                // last parse; Unity only refills it when the text mesh is generated, for example
                // by ForceMeshUpdate.
                var parsed = textPreprocessor != null ? textPreprocessor.PreprocessText(m_text) : m_text;
                if (parsed != m_ParsedFor) { m_TextInfo.Parse(parsed); m_ParsedFor = parsed; }
                return m_TextInfo;
            }
        }

        /// <summary>
        /// Empty in this stub; Unity's UpdateVertexData pushes changed vertex data, such as edited
        /// colors32, to the mesh.
        /// </summary>
        public void UpdateVertexData() { }

        public void SetText(string sourceText) => text = sourceText;
        public void SetText(StringBuilder sourceText) => text = sourceText.ToString();
        public void SetText(char[] sourceText) => text = new string(sourceText);
        public void SetText(char[] sourceText, int start, int length) => text = new string(sourceText, start, length);
        public void SetText(string sourceText, float arg0) => SetFormatted(sourceText, arg0);
        public void SetText(string sourceText, float arg0, float arg1) => SetFormatted(sourceText, arg0, arg1);
        public void SetText(string sourceText, float arg0, float arg1, float arg2) => SetFormatted(sourceText, arg0, arg1, arg2);
        public void SetText(string sourceText, float arg0, float arg1, float arg2, float arg3) => SetFormatted(sourceText, arg0, arg1, arg2, arg3);
        public void SetText(string sourceText, float arg0, float arg1, float arg2, float arg3, float arg4) => SetFormatted(sourceText, arg0, arg1, arg2, arg3, arg4);
        public void SetText(string sourceText, float arg0, float arg1, float arg2, float arg3, float arg4, float arg5) => SetFormatted(sourceText, arg0, arg1, arg2, arg3, arg4, arg5);
        public void SetText(string sourceText, float arg0, float arg1, float arg2, float arg3, float arg4, float arg5, float arg6) => SetFormatted(sourceText, arg0, arg1, arg2, arg3, arg4, arg5, arg6);
        public void SetText(string sourceText, float arg0, float arg1, float arg2, float arg3, float arg4, float arg5, float arg6, float arg7) => SetFormatted(sourceText, arg0, arg1, arg2, arg3, arg4, arg5, arg6, arg7);

        static readonly Regex s_Arg = new Regex(@"\{(\d)(?::(\d+))?\}");

        void SetFormatted(string sourceText, params float[] args) => text = s_Arg.Replace(sourceText ?? string.Empty, m =>
        {
            int i = m.Groups[1].Value[0] - '0';
            if (i >= args.Length) return m.Value;
            int decimals = m.Groups[2].Success ? int.Parse(m.Groups[2].Value) : 0;
            return args[i].ToString("F" + decimals, CultureInfo.InvariantCulture);
        });
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TextMeshPro : TMP_Text { }

    public static class TMP_TextUtilities
    {
        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera) => -1;
    }

    public class TMP_Settings : ScriptableObject { }
}
