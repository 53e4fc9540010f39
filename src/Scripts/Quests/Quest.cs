/*
 * Abstract base for quest components, holding the description asset, allowed area, UI priority and
 * an event flag that subclasses set. Each enabled instance is registered with
 * TrackingHandler<Quest>, which is what Instances reads, and subclasses return the next QuestState
 * from UpdateProgress given whether the quest is active.
 */
using UnityEngine;

[RequireComponent(typeof(SceneObjectIdentifier))]
public abstract class Quest : QuestBehaviour
{
	[SerializeField] [NotNull] private QuestDescription m_description;
	[SerializeField] private QuestArea m_allowedArea;
	[SerializeField] [Tooltip("UI priority, higher value is higher on screen")] private int m_priority;

	// Private ....................................................................................
	protected bool m_isEvent;

	// Properties .................................................................................

	public static OrderedHashSet<Quest>.Reader Instances => TrackingHandler<Quest>.Instances;
	public bool IsEvent => m_isEvent;
	public string Name => m_description.Name;
	public string Description => m_description.Description;
	public Sprite Icon => m_description.Icon;
	public int Priority => m_priority;
	public QuestDescription DescriptionAsset => m_description;
	public QuestArea AllowedArea => m_allowedArea;

	// Methods ....................................................................................

	public abstract QuestState UpdateProgress(bool isActive);

	// MonoBehaviour ..............................................................................

	protected virtual void OnEnable()
	{
		// Overrides must call these base methods to keep Instances in step with the enabled
		// quests.
		TrackingHandler<Quest>.AddInstance(this);
	}

	protected virtual void OnDisable()
	{
		TrackingHandler<Quest>.RemoveInstance(this);
	}
}
