/*
 * Dropdown option entry that carries an arbitrary object alongside its displayed text.
 */
using TMPro;

public class DropdownCustomOption : TMP_Dropdown.OptionData
{
    public object Value;

    public DropdownCustomOption(string text, object value)
        : base(text)
    {
        Value = value;
    }
}
