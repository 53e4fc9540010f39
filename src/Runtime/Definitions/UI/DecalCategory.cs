using UnityEngine;

/// <summary>
/// Definition for decal categories
/// </summary>
[CreateAssetMenu(menuName = "Game/Decal category")]
public class DecalCategory : Definition
{
    [SerializeField]
    [LocalizedStringFormat("decalCategory.{0}.name", "Decal category name - {0}")]
    [Tooltip("Category name")]
    private LocalizedString m_name = LocalizedString.Null;

    [SerializeField]
    [LocalizedStringFormat("decalCategory.{0}.desc", "Decal category description - {0}")]
    [Tooltip("Category description")]
    private LocalizedString m_description = LocalizedString.Null;

    [Tooltip("Category icon")]
    public Sprite Icon;

    [Tooltip("Category sort order")]
    public int SortOrder;

    /// <summary>
    /// Gets the category name
    /// </summary>
    public string Name => m_name.Text;

    /// <summary>
    /// Gets the category description
    /// </summary>
    public string Description => m_description.Text;

    /// <summary>
    /// Gets the category name locatization object
    /// </summary>
    public LocalizedString NameLocalization { get => m_name; set => m_name = value; }

    /// <summary>
    /// Gets the category description locatization object
    /// </summary>
    public LocalizedString DescriptionLocalization { get => m_description; set => m_description = value; }

    public override Sprite GetIcon()
    {
        return Icon;
    }

    public override string ToString()
    {
        return Name;
    }

    protected override void Localize(LocalizationProcessor handler)
    {
        handler.Process(ref m_name);
        handler.Process(ref m_description);
    }
}
