/*
 * Maps a legacy array of group lists to cog groups by index: the last entry to AttackCogGroup, the
 * one before it to DefenseCogGroup, every earlier one to WorkCogGroup; three entries give Work,
 * Defense, Attack.
 */
using System.Collections.Generic;
using UnityEngine;

public static partial class CrewExtensions
{
    public static void LoadGroupsObsolete(CrewBase crew, List<ObjectReference>[] oldGroupData)
    {
        for (int i = 0; i < oldGroupData.Length; i++)
        {
            if (i == oldGroupData.Length - 1)
            {
                TryFindCogGroup<AttackCogGroup>(crew);
            }
            else if (i == oldGroupData.Length - 2)
            {
                TryFindCogGroup<DefenseCogGroup>(crew);
            }
            else
            {
                TryFindCogGroup<WorkCogGroup>(crew);
            }
        }
    }
}
