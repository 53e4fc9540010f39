/*
 * Orders workshop list entries, each pairing a local and a workshop item, so that active pairs
 * come first, then inactive pairs with a local item, then the rest. Within each group entries sort
 * by title. A pair is active when either item's ModId is in the set built from a ModConfig. A
 * shared instance is built from ModManager.Configuration.
 */
using System.Collections.Generic;
using UnityEngine;

public class ModComparer : IComparer<WorkshopBaseUi.ItemPair>
{
    public static ModComparer Instance
    {
        get
        {
            // The set is refilled only while it is empty and the configuration now lists mods. A
            // set that is already filled is never refreshed here, so later changes need
            // SetActiveMods.
            if (m_instance.m_activeMods.Count == 0)
            {
                if (ModManager.Configuration.Mods.Count > 0)
                    m_instance.SetActiveMods(ModManager.Configuration);
            }
            return m_instance;
        }
    }

    static readonly ModComparer m_instance = new ModComparer(ModManager.Configuration);
    HashSet<ModId> m_activeMods = new HashSet<ModId>();
    
    public ModComparer(ModConfig configuration)
    {
        SetActiveMods(configuration);
    }

    public void SetActiveMods(ModConfig configuration)
    {
        m_activeMods.Clear();
        foreach (var x in configuration.Mods)
            m_activeMods.Add(x.ModId);
    }

    public bool IsModActive(ModId id)
    {
        return m_activeMods.Contains(id);
    }

    public int Compare(WorkshopBaseUi.ItemPair x, WorkshopBaseUi.ItemPair y)
    {
        var xActive = m_activeMods.Contains(x.LocalItem.ModId) || m_activeMods.Contains(x.WorkshopItem.ModId);
        var yActive = m_activeMods.Contains(y.LocalItem.ModId) || m_activeMods.Contains(y.WorkshopItem.ModId);
        if (xActive != yActive)
        {
            return xActive ? -1 : 1;
        }

        if (!xActive)
        {
            var xLocal = x.LocalItem.IsLocal;
            var yLocal = y.LocalItem.IsLocal;
            if (xLocal != yLocal)
            {
                return xLocal ? -1 : 1;
            }
        }

        // Titles fall back from workshop to local to an empty string, so a pair with no titles
        // sorts before titled ones.
        return (x.WorkshopItem.Title ?? x.LocalItem.Title ?? string.Empty)
            .CompareTo(y.WorkshopItem.Title ?? y.LocalItem.Title ?? string.Empty);
    }
}
