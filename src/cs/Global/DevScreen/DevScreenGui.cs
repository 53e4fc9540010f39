/*
 * Edits the public instance bool, float and int fields of DevSettings.Instance by reflection in an
 * IMGUI layout. Refresh must run first, since both arrays start empty; it caches the fields, with
 * each value as text at the same index. OnGUI writes toggled bools back at once and parses edited
 * text. Dispose only empties the caches.
 */
using System;
using System.Globalization;
using System.Reflection;
using UnityEngine;

/// <summary>Editor of the <see cref="DevSettings"/> drawn with IMGUI: a toggle per bool setting, a text field per number.</summary>
public class DevScreenGui : IDisposable
{
    private FieldInfo[] m_fields = Array.Empty<FieldInfo>();
    private string[] m_texts = Array.Empty<string>();

    /// <summary>Reads the settings fields and their current values.</summary>
    public void Refresh()
    {
        m_fields = Array.FindAll(typeof(DevSettings).GetFields(BindingFlags.Public | BindingFlags.Instance),
            s => s.FieldType == typeof(bool) || s.FieldType == typeof(float) || s.FieldType == typeof(int));
        // Invariant culture matches the parsing in OnGUI, so 0.5 shows and parses as 0.5 under any
        // locale; bool fields get a text too, but OnGUI never reads it.
        m_texts = Array.ConvertAll(m_fields, s => Convert.ToString(s.GetValue(DevSettings.Instance), CultureInfo.InvariantCulture));
    }

    /// <summary>Draws the settings, returns true when one of them changed.</summary>
    public bool OnGUI()
    {
        var settings = DevSettings.Instance;
        bool changed = false;
        for (int i = 0; i < m_fields.Length; i++)
        {
            var field = m_fields[i];
            if (field.FieldType == typeof(bool))
            {
                bool value = (bool)field.GetValue(settings);
                bool newValue = GUILayout.Toggle(value, field.Name);
                if (newValue != value)
                {
                    field.SetValue(settings, newValue);
                    changed = true;
                }
                continue;
            }

            GUILayout.BeginHorizontal();
            GUILayout.Label(field.Name);
            string text = GUILayout.TextField(m_texts[i]);
            GUILayout.EndHorizontal();
            if (text == m_texts[i])
                continue;
            // The edit is kept even if it fails to parse, as with "-" or an empty field: it stays
            // on screen, the setting keeps its old value and changed stays false for this field.
            m_texts[i] = text;
            if (field.FieldType == typeof(float) && float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float f))
                field.SetValue(settings, f);
            else if (field.FieldType == typeof(int) && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int n))
                field.SetValue(settings, n);
            else
                continue;
            changed = true;
        }
        return changed;
    }

    public void Dispose()
    {
        m_fields = Array.Empty<FieldInfo>();
        m_texts = Array.Empty<string>();
    }
}
