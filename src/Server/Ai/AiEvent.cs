/// <summary>
/// Event raiser for AI nodes, bound to the current brain's events. Raise rebinds when the thread's
/// brain differs from the bound one, and logs an error if called outside a thread before any
/// binding.
/// </summary>
public struct AiEvent<T>
{
	public readonly EventCachedInstance<T> Event;

	private AiEvent(GameObjectEvents events)
	{
		Event = new EventCachedInstance<T>(events);
	}

	public void Init(AiNode node)
	{
		var brain = (Brain)AiThread.Current.Context;
		this = new AiEvent<T>(brain.Events);
	}

	public void Raise(in T data)
	{
		var brain = (Brain)AiThread.Current?.Context;
		if (brain == null)
		{
			if (Event.GameObject == null)
			{
				UnityEngine.Debug.LogError($"Trying to Raise uninitialized AiEvent outside of AiThread context");
				return;
			}
		}
		else if (brain.gameObject != Event.GameObject)
			this = new AiEvent<T>(brain.Events);

		Event.Event.Raise(data);
	}
}
