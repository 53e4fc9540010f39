/*
 * Shows the local player's stats as two columns: names from the keys of stats.Stats, and formatted
 * values from its key/value entries. Each column is rebuilt every frame by
 * TemplateCollection.EnsureItems from its own text template. This class is the initializer for
 * both element types, and the explicit Setup overloads pick the column. When the local player has
 * no PlayerStats, nothing is updated.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class PlayerStatsUi : MonoBehaviour, ITemplateInitializer<PlayerStatDefinition>, ITemplateInitializer<KeyValuePair<PlayerStatDefinition, float>>
{
    #region Fields
    [NotNull, SerializeField]
    private GameObject m_nameContainer;
    [NotNull, SerializeField]
    private GameObject m_valueContainer;
    [NotNull, SerializeField]
    private TextMeshProUGUI m_nameTemplate;
    [NotNull, SerializeField]
    private TextMeshProUGUI m_valueTemplate;
    #endregion

    #region MonoBehaviour
    private void Update()
    {
        if (Player.Local.TryGetComponentSafe(out PlayerStats stats))
        {
            // Name column: one row per stat definition.
            TemplateCollection.EnsureItems(this, m_nameContainer, m_nameTemplate.gameObject, stats.Stats.Keys.GetEnumerator(), HideFlags.DontSave);
            // Value column: driven by the same Stats collection, one row per entry.
            TemplateCollection.EnsureItems(this, m_valueContainer, m_valueTemplate.gameObject, stats.Stats.GetEnumerator(), HideFlags.DontSave);
        }
    }
    #endregion

    #region Initialize
    void ITemplateInitializer<PlayerStatDefinition>.Setup(GameObject instance, PlayerStatDefinition data)
    {
        // Name rows show only the definition's Name.
        instance.GetComponent<TextMeshProUGUI>().text = data.Name;
    }
    void ITemplateInitializer<KeyValuePair<PlayerStatDefinition, float>>.Setup(GameObject instance, KeyValuePair<PlayerStatDefinition, float> data)
    {
        // The definition formats its own value, so units and precision come from
        // PlayerStatDefinition.Format.
        instance.GetComponent<TextMeshProUGUI>().text = data.Key.Format(data.Value);
    }
    #endregion
}
