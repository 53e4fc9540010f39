/*
 * Holds the start areas offered in custom settings. The validation method adds one error for each
 * area whose quest-area GUID is empty, naming the area by its shown name.
 */
using System.Collections.Generic;
using UnityEngine;

public class CustomSettingsAreaConfig : ScriptableObject
{
    [Validate]
    private ValidationErrors ValidateAreaGuids()
    {
        ValidationErrors errors = ValidationErrors.None;
        foreach (AreaUIDefinition area in Areas)
        {
            if (area.AreaObjectGuid == GUID.Empty)
            {
                errors += ValidationErrors.Create($"{area.SettingsName} GUID isn't viable", false);
            }
        }
        return errors;
    }

    public List<AreaUIDefinition> Areas = new List<AreaUIDefinition>();
}
