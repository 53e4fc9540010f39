/*
 * Builds Unity rich-text markup in a StringBuilder by switching between named styles from a style
 * list. Callers assign Styles, then use AppendString or CurrentStyle for each run of text. Each
 * style change first closes the tags the previous style opened, so tags from different runs never
 * overlap. ToStringAndClear closes any open tags, returns the text and resets the buffer and tag
 * flags. RichTextStyles is a ScriptableObject whose list converts implicitly to the writer's
 * Styles type.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

#pragma warning disable UNT0014

[Serializable]
public struct RichTextStyle
{
	public string Name;
	public int Size;
	public bool HasColor;
	public Color Color;
	public bool IsBold;
	public bool IsItalic;

	public RichTextStyle(string name, Color? color, int? size, bool isBold = false, bool isItalic = false)
	{
		Name = name;
		// A null color leaves HasColor false, so no color tag is written; a null size becomes 0,
		// which SetStyle treats as no size tag.
		HasColor = color != null;
		Color = color.GetValueOrDefault();
		Size = size.GetValueOrDefault();
		IsBold = isBold;
		IsItalic = isItalic;
	}
}

[CreateAssetMenu(menuName = "RichTextStyles")]
public class RichTextStyles : ScriptableObject
{
	public static implicit operator List<RichTextStyle>(RichTextStyles styles)
	{
		return styles.Styles;
	}

	public static implicit operator ListReader<RichTextStyle>(RichTextStyles styles)
	{
		return styles.Styles;
	}

	public List<RichTextStyle> Styles = new List<RichTextStyle>();
}

public class RichTextWriter
{
	public StringBuilder Text;
	public ListReader<RichTextStyle> Styles;

	bool m_hasSize;
	bool m_hasColor;
	bool m_hasBold;
	bool m_hasItalic;

	string m_currentStyle;
	public string CurrentStyle
	{
		get => m_currentStyle;
		set => SetStyle(value);
	}

	public bool IsEmpty => Text.Length == 0;

	public RichTextWriter(int capacity = 128)
	{
		Text = new StringBuilder(capacity);
	}

	public void Clear()
	{
		Text.Clear();
		m_hasSize = false;
		m_hasColor = false;
		m_hasBold = false;
		m_hasItalic = false;
	}

	public string ToStringAndClear()
	{
		CloseTags();
		string result = Text.ToString();
		Clear();
		return result;
	}

	public void SetStyle(string name)
	{
		if (!string.Equals(m_currentStyle, name, StringComparison.OrdinalIgnoreCase))
		{
			foreach (var style in Styles)
			{
				if (string.Equals(style.Name, name, StringComparison.OrdinalIgnoreCase))
				{
					SetStyle(style);
					return;
				}
			}

			// An unknown name closes any open tags, so the text that follows is unstyled.
			CloseTags();
			m_currentStyle = null;
		}
	}

	void SetStyle(in RichTextStyle style)
	{
		CloseTags();

		if (style.IsItalic)
		{
			Text.Append("<i>");
			m_hasItalic = true;
		}
		if (style.IsBold)
		{
			Text.Append("<b>");
			m_hasBold = true;
		}
		if (style.HasColor)
		{
			WriteColor(style.Color);
			m_hasColor = true;
		}
		if (style.Size > 0)
		{
			WriteSize(style.Size);
			m_hasSize = true;
		}
	}

	public void AppendString(string style, string text)
	{
		CurrentStyle = style;
		Text.Append(text);
	}

	/// <summary>
	/// Tags close in the reverse of the order SetStyle opens them (italic, bold, color, size),
	/// which keeps them properly nested.
	/// </summary>
	public void CloseTags()
	{
		CloseTag(ref m_hasSize, "</size>");
		CloseTag(ref m_hasColor, "</color>");
		CloseTag(ref m_hasBold, "</b>");
		CloseTag(ref m_hasItalic, "</i>");
	}

	void CloseTag(ref bool isOpen, string tagEnd)
	{
		if (isOpen)
		{
			Text.Append(tagEnd);
			isOpen = false;
		}
	}

	void WriteSize(int size)
	{
		Text.Append("<size=");
		Text.Concat(size);
		Text.Append(">");
	}

	void WriteColor(Color color)
	{
		Text.Append("<color=#");

		WriteColorComponentHex(color.r);
		WriteColorComponentHex(color.g);
		WriteColorComponentHex(color.b);
		WriteColorComponentHex(color.a);

		Text.Append(">");
	}

	/// <summary>
	/// Scales a 0–1 channel to a byte and writes it as two hex digits; e.g. 0.5 × 255 = 127.5
	/// rounds to 128, written as 80. Four calls produce RRGGBBAA.
	/// </summary>
	void WriteColorComponentHex(float value)
	{
		CharExtensions.ByteToHex((byte)Mathf.RoundToInt(value * 255f), out var high, out var low);
		Text.Append(high).Append(low);
	}
}

#pragma warning restore UNT0014
