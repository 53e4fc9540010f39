using System.IO;
using UnityEngine;

/// <summary>Saved data kept as an asset (a drillship saved to spawn from), in the format of the saved games.</summary>
public class SaveAsset : ScriptableObject
{
    [SerializeField, TextArea]
    private string m_json;

    /// <summary>The data, read anew on each access so that loading it never changes the asset.</summary>
    public Data Data => PersistenceJsonExtensions.Read(new StringReader(m_json));
}
