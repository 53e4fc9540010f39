/*
 * Gives AI brains a shared event hub, and lets subscribers running inside an AI thread bind to the
 * events of the brain that owns that thread.
 */
using UnityEngine;

public abstract class Brain : MonoBehaviour
{
	[NotNull]
	[SerializeField] private GameObjectEvents m_events;

	public abstract void Restart();

	public GameObjectEvents Events => m_events;
}

public static class BrainExtensions
{
	public static void Subscribe<T>(ref this EventCachedSubscriber<T> eventSubscriber, AiNode node)
	{
		var brain = (Brain)AiThread.Current.Context;
		eventSubscriber.Subscribe(brain.Events);
	}
}
