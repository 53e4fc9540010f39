using Rock;
using UnityEngine;

/// <summary>Helper functions for the QuestHud</summary>
public static class QuestHudHelper
{
    /// <summary>Check if item is highlighted</summary>
    /// <param name="definition">Item definition</param>
    /// <param name="flags">Task action flags</param>
    /// <returns>Returns true when the item is highlighted</returns>
    public static bool IsHighligted(Definition definition, TaskFlags flags)
    {
        if (QuestMinimizeButton.IsQuestUiVisible)
        {
            QuestHud instance = TrackingBehaviour<QuestHud>.Instance;
            if (instance != null)
            {
                foreach (QuestHud.HighlightInfo highlight in instance.Highlights)
                {
                    if (highlight.Definition == definition && (highlight.Task.Flags & flags) == flags)
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>Check if item is highlighted</summary>
    /// <param name="definition">Item definition</param>
    /// <param name="inventory">Source inventory</param>
    /// <returns>Returns true when the item is highlighted</returns>
    public static bool IsHighligted(Definition definition, InventoryBase inventory)
    {
        bool isLocal = inventory.GetGameObject() == Player.Local;
        return IsHighligted(definition, (!isLocal) ? TaskFlags.RequiredRemote : TaskFlags.RequiredLocal);
    }
}
