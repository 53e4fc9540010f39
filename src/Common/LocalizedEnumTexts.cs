/*
 * Holds a serialized list pairing enum values with localized texts, and looks up the text for a
 * value. Lookup prefers an exact match. For FlagsAttribute enums it otherwise joins, with commas,
 * the texts of every nonzero element whose bits are all set in the value. Editor buttons add
 * elements for values that have no text yet, and rebuild localization ids from a base id made of
 * the asset name plus a cleaned value name.
 */
using System;
using System.Collections.Generic;
using Rock.Localization;
using UnityEngine.Serialization;

public abstract class LocalizedEnumTexts<T> : LocalizedScriptableObject
    where T : unmanaged, Enum
{
    public static bool IsFlagsEnum = Attribute.IsDefined(typeof(T), typeof(FlagsAttribute), false);

    public Element[] Elements = EmptyArray<Element>.Value;

    [Serializable]
    public struct Element
    {
        public T Value;

        [FormerlySerializedAs("Name")]
        public LocalizedString Text;
    }

    protected override void Localize(LocalizationProcessor handler)
    {
        for (int i = 0; i < Elements.Length; i++)
        {
            // Taken by ref so the processor's changes to Text land in the array and not in a
            // struct copy.
            ref var element = ref Elements[i];
            handler.Process(ref element.Text);
        }
    }

    public bool TryGetText(T value, out string localizedText)
    {
        if (TryGetSingleText(value, out localizedText))
        {
            return true;
        }

        if (IsFlagsEnum)
        {
            string combined = null;
            foreach (var element in Elements)
            {
                ulong flag  = element.Value.ToUInt64();
                ulong bits  = value.ToUInt64();
                // A zero flag would match every value, so it is skipped; for value 5, the elements
                // 1 and 4 match and 2 does not, giving "one, four".
                if (flag != 0 && (bits & flag) == flag)
                {
                    combined = combined != null ? combined + ", " + (string)element.Text : (string)element.Text;
                }
            }

            localizedText = combined;
            return combined != null;
        }

        localizedText = null;
        return false;
    }

    private bool TryGetSingleText(T value, out string localizedText)
    {
        foreach (var element in Elements)
        {
            if (EqualityComparer<T>.Default.Equals(element.Value, value))
            {
                localizedText = (string)element.Text;
                return true;
            }
        }

        localizedText = null;
        return false;
    }

    public virtual string GetBaseId()
    {
        return "enumTexts." + name + ".";
    }

    [Button]
    public void GenerateValues()
    {
        var baseId = GetBaseId();
        foreach (var value in Enum.GetValues(typeof(T)))
        {
            // This runs the flags lookup too, so a combined flag value already covered by its
            // single-bit elements gets no element of its own.
            if (!TryGetText((T)value, out _))
            {
                var element = new Element();
                element.Value = (T)value;
                element.Text  = GenerateName(value.ToString());
                GenerateLocalizationId(baseId, ref element);
                Elements = ArrayHelper.Append(Elements, element);
            }
        }
    }

    [Button]
    public void GenerateLocalizationIds()
    {
        GenerateLocalizationIds(GetBaseId());
    }

    public void GenerateLocalizationIds(string baseId)
    {
        for (int i = 0; i < Elements.Length; i++)
        {
            GenerateLocalizationId(baseId, ref Elements[i]);
        }
    }

    public void GenerateLocalizationId(string baseId, ref Element element)
    {
        var valueName = GenerateName(element.Value.ToString());
        element.Text = new LocalizedString(baseId + valueName, element.Text.OriginalText, "Name for enum value: " + typeof(T).Name + "." + valueName);
    }

    public static string GenerateName(string value)
    {
        // Strips every occurrence of the enum type name, then a leading k_ in any case; for enum
        // Color, k_ColorRed becomes k_Red and then Red.
        value = value.Replace(typeof(T).Name, string.Empty);
        if (value.StartsWith("k_", StringComparison.OrdinalIgnoreCase))
        {
            value = value.Substring(2);
        }

        return value;
    }
}
