/*
 * Data component listing, as strings, the help pages that are enabled.
 */
using UnityEngine;

public class DataEnabledHelpPages : DataComponent
{
    public string[] EnabledPages;
}
