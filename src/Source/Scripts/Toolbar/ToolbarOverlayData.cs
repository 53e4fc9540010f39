/*
 * Localized asset holding a toolbar overlay's icon, icon color and description, with a plain
 * accessor for each. Localize passes the description to the localization processor by reference,
 * so processing can replace the stored value.
 */
using UnityEngine;
using UnityEngine.Serialization;

[CreateAssetMenu(menuName = "Game/ToolbarOverlayData")]
public class ToolbarOverlayData : LocalizedScriptableObject
{
    [NotNull]
    [SerializeField]
    private Sprite m_icon;

    [SerializeField]
    private Color m_iconColor = Color.white;

    /// <summary>
    /// Data serialized under the name m_value also loads into this field.
    /// </summary>
    [SerializeField, FormerlySerializedAs("m_value")]
    private LocalizedString m_description = LocalizedString.Null;

    public Sprite Icon
    {
        get => m_icon;
        set => m_icon = value;
    }

    public Color IconColor
    {
        get => m_iconColor;
        set => m_iconColor = value;
    }

    public LocalizedString DescriptionLocalization
    {
        get => m_description;
        set => m_description = value;
    }

    /// <summary>
    /// Reads the current text from the localized string on each access.
    /// </summary>
    public string Description => m_description.Text;

    protected override void Localize(LocalizationProcessor handler)
    {
        handler.Process(ref m_description);
    }
}
