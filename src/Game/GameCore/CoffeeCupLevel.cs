/*
 * Positions a cup's liquid surface between an empty and a full local height according to the
 * health stat of the held item, and recomputes it each time the component is enabled.
 */
using UnityEngine;

public class CoffeeCupLevel : MonoBehaviour
{
    [NotNull,
     SerializeField,
     Tooltip("The tool component")]
    Tool m_tool;

    [NotNull,
     SerializeField,
     Tooltip("The transform of the coffe cup level that should be lowered when used")]
    Transform m_coffeCupLevelTransform;

    [SerializeField,
     Tooltip("The Y local value of a full cup")]
    float m_maxLevel;

    [SerializeField,
     Tooltip("The Y local value of an empty cup")]
    float m_minLevel = -.08f;


    public void OnEnable()
    {
        ChangeCoffeeCupLiquidLevel();
    }

    public void ChangeCoffeeCupLiquidLevel()
    {
        var inventory = m_tool.User.Inventory as Inventory;

        // The level only changes when the tool's user has an Inventory that holds the tool's item;
        // otherwise the transform keeps its current position.
        if (inventory != null && inventory.TryFindSlot(m_tool.Item, 0, out int slot))
        {
            var healthStat = RuntimeAssetCache<CommonStats>.Instance.Health;
            // A missing stat or a missing float value counts as 1, so the cup shows as full.
            var healthPropertyValue = inventory.TryGetStat(slot, healthStat, out var value)
                ? value.GetValueOrDefault<float>(PropertyType.Float, 1f)
                : 1f;

            float range = m_maxLevel - m_minLevel;
            // This is a linear mapping: with max 0 and min -0.08, a health of 0.5 gives 0 + ... =
            // -0.08 + 0.08 * 0.5 = -0.04.
            float levelValue = m_minLevel + range * healthPropertyValue;

            m_coffeCupLevelTransform.localPosition = new Vector3(m_coffeCupLevelTransform.localPosition.x, levelValue,
                m_coffeCupLevelTransform.localPosition.z);
        }
    }
}
