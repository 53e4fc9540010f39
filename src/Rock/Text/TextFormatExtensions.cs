/*
 * Writes formatted values into one shared StringBuilder and hands it to the label through SetText,
 * so no intermediate string is built. Each method clears the builder via Builder, fills it with
 * ConcatValue or ConcatFormat, and passes it through Set.
 */
using System.Text;
using TMPro;

// Formatted texts of TextMeshPro labels ("{0} / {1}", "{0:0.0} s"...), see StringBuilderExtensions.ConcatFormat; gives the label back.
public static class TextFormatExtensions
{
    private static readonly StringBuilder m_builder = new StringBuilder(256);

    /// <summary>
    /// Reading this property clears the builder, so every call starts from empty text; a second
    /// read within the same call would wipe what the first one wrote.
    /// </summary>
    private static StringBuilder Builder => m_builder.Clear();

    private static TMP_Text Set(TMP_Text text, StringBuilder value)
    {
        // A null label is skipped and null is returned, but the builder has still been filled.
        if (text != null) text.SetText(value);
        return text;
    }

    public static TMP_Text SetTextValue<T>(this TMP_Text text, T value) => Set(text, Builder.ConcatValue(value));

    public static TMP_Text SetTextFormat<T0>(this TMP_Text text, string format, T0 arg0) => Set(text, Builder.ConcatFormat(format, arg0));
    public static TMP_Text SetTextFormat<T0,T1>(this TMP_Text text, string format, T0 arg0, T1 arg1) => Set(text, Builder.ConcatFormat(format, arg0, arg1));
    public static TMP_Text SetTextFormat<T0,T1>(this TMP_Text text, string format, T0 arg0, T1 arg1, SimpleNumberFormat numberFormat) => Set(text, Builder.ConcatFormat(format, arg0, arg1, numberFormat));
    public static TMP_Text SetTextFormat<T0,T1,T2>(this TMP_Text text, string format, T0 arg0, T1 arg1, T2 arg2) => Set(text, Builder.ConcatFormat(format, arg0, arg1, arg2));
    public static TMP_Text SetTextFormat<T0,T1,T2,T3>(this TMP_Text text, string format, T0 arg0, T1 arg1, T2 arg2, T3 arg3) => Set(text, Builder.ConcatFormat(format, arg0, arg1, arg2, arg3));
    public static TMP_Text SetTextFormat<T0,T1,T2,T3,T4,T5,T6>(this TMP_Text text, string format, T0 arg0, T1 arg1, T2 arg2, T3 arg3, T4 arg4, T5 arg5, T6 arg6, SimpleNumberFormat numberFormat) => Set(text, Builder.ConcatFormat(format, arg0, arg1, arg2, arg3, arg4, arg5, arg6, numberFormat));
}
