using System.Collections.Generic;

using Reactor.Quests;

using UnityEngine;


public abstract class TaskScriptList<TElement> : TaskScript<List<TElement>>
{
	private static List<TElement> m_tmpArgument = new List<TElement>(1);
	
	public bool UpdateProgress(TElement arg)
	{
		using (m_tmpArgument.Temporary())
		{
			m_tmpArgument.Add(arg);

			return UpdateProgress(m_tmpArgument);
		}
	}
}


///<summary> Task-like class, intended for reuse in the code of bigger tasks </summary>
public abstract class TaskScript<TArgs> : Task
{
	[SerializeField]
	private TArgs m_data = default;

	/// <summary> Implementation of actual task behaviour </summary>
	protected abstract bool OnUpdateProgress(in TArgs args);

	protected TArgs GetRootArguments() => m_data;

	public bool UpdateProgress(in TArgs args)
	{
		using (QuestDebuggerEvent.Begin(this))
		{
			if (OnUpdateProgress(args))
			{
				QuestDebuggerEvent.TaskCompleted(this);
				return true;
			}
			return false;
		}
	}

	protected sealed override bool OnUpdateProgress() => OnUpdateProgress(m_data);

	public void DebugAutoComplete( in TArgs args) => OnDebugAutoComplete(args);

	public sealed override void DebugAutoComplete() => OnDebugAutoComplete(m_data);

	/// <summary> Relays default behaviour. Override to implement custom behaviour. </summary>
	protected virtual void OnDebugAutoComplete(in TArgs args) => base.DebugAutoComplete();
}
