/*
 * Repairs damaged facility modules: it is skipped when none are damaged, and otherwise hands the
 * damaged list to the repair task.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Q04_RepairModule : Task, IQuestSkipCondition
{
	static List<GridModule> m_tmpDamaged = new List<GridModule>(32);

	[SerializeField] [NotNull] TaskRepair m_taskRepair;

	bool IQuestSkipCondition.SkipCondition()
	{
		using(m_tmpDamaged.Temporary())
		{
			ModuleHelper.GetDamagedModules(DorvoriaQuestContext.PlayerBinding.FacilityRuntime, m_tmpDamaged);
			return m_tmpDamaged.Count == 0;
		}
	}

	protected override bool OnUpdateProgress()
	{
		using(m_tmpDamaged.Temporary())
		{
			ModuleHelper.GetDamagedModules(DorvoriaQuestContext.PlayerBinding.FacilityRuntime, m_tmpDamaged);
			if(m_tmpDamaged.Count == 0)
			{
				// Quest completed
				return true;
			}
			// Stage keeps the highest damaged count seen, and nulls pad the list to it, so the
			// list handed to the repair task never gets shorter than that count.
			QuestBehaviour.Quest.Stage = Math.Max(QuestBehaviour.Quest.Stage, m_tmpDamaged.Count);
			while(m_tmpDamaged.Count < QuestBehaviour.Quest.Stage)
			{
				m_tmpDamaged.Add(null);
			}
			if(!m_taskRepair.UpdateProgress(m_tmpDamaged))
			{
				return false;
			}
			return true;
		}
	}
}
