/*
 * Opens the inventory window with the serialized UseContext when used, but only while the target
 * inventory has at least one used slot.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class UseOpenInventory : LocalUseComponent
{
    private static UseConditionList<LocalUseComponent> m_conditions;

    [NotNull, SerializeField, FormerlySerializedAs("Target")]
    private Inventory m_target;
    [NotNull, SerializeField]
    private UseContext m_useContext;

    protected override UseConditionList<LocalUseComponent> Conditions => m_conditions;

    static UseOpenInventory()
    {
        // Builds its own list from the defaults plus an IsAvailable check in Enable mode. The cast
        // in the lambda holds because this private list is returned only by this class's
        // Conditions.
        var conditions = new UseConditionList<LocalUseComponent>();
        conditions.Add(DefaultConditions);
        conditions.Add(
            "IsAvailable",
            UseConditionMode.Enable,
            x => ((UseOpenInventory)x).m_target.UsedSlotCount > 0);

        m_conditions = conditions;
    }

    protected override void LocalUse(GameObject user)
    {
        GameWindowManager.Instance.Open(GameWindows.Inventory, m_useContext);
    }

    private void Start()
    {

    }
}
