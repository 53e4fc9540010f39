/*
 * Stores ore-deposit settings for a module: a model, the item it yields and a yield range, all
 * exposed read-only. An editor check makes sure the destroyed variant named by GridModuleDeath on
 * the same object uses this data.
 */
using UnityEngine;

/// <summary>
/// Integrates module deaths and ore drops.
/// Attach this next to GridModuleDeath.
/// </summary>
public class GridModuleDeathDepositData : MonoBehaviour
{
    [NotNull, SerializeField, Tooltip("Model representing deposit for mining")]
    private ExposedPrefab m_depositModel;
    [NotNull, SerializeField, Tooltip("Item mined from deposit")]
    private ItemDefinition m_depositItem;
    /// <summary>
    /// Both yield bounds default to 1.
    /// </summary>
    [SerializeField, Tooltip("The richness of the deposit")]
    private int m_minYield = 1;
    [SerializeField, Tooltip("The richness of the deposit")]
    private int m_maxYield = 1;

    public ExposedPrefab DepositModel { get { return m_depositModel; } }
    public ItemDefinition DepositItem { get { return m_depositItem; } }
    public int MinYield { get { return m_minYield; } }
    public int MaxYield { get { return m_maxYield; } }

    [Validate("Destroyed variant prefab in GridModuleDeath does not have any component which handles GridModuleDeathDepositData.")]
    private bool DestroyedVariantUsesData
    {
        get
        {
            GridModuleDeath gridDeath;
            // This is false when there is no GridModuleDeath on this object, when it has no
            // destroyed variant, or when the variant does not use this data type.
            return TryGetComponent(out gridDeath) && gridDeath.DestroyedVariant != null && gridDeath.DestroyedVariant.IsUsingData<GridModuleDeathDepositData>();
        }
    }
}
