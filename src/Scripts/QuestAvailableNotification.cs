/*
 * Plays a notification sound when a quest becomes available, unless the sound is already playing
 * or this object sits inside the submarine interior or inside the train wagons of its crew
 * member's drillship.
 */
using System;

using UnityEngine;

public class QuestAvailableNotification : MonoBehaviour
{
	[SerializeField]
	[NotNull]
	private AudioSource m_notification;

	private TrainCrewMember m_trainCrewMemeber;

	private TrainWagons m_trainWagons;

	private void OnEnable()
	{
		QuestRuntime.QuestChanged += OnQuestChanged;
	}

	private void OnDisable()
	{
		QuestRuntime.QuestChanged -= OnQuestChanged;
	}

	private void OnQuestChanged(QuestChangedEvent questChanged)
	{
		// Only quests that are now available count, and a quest leaving the Active state is
		// ignored.
		if (!questChanged.Instance.IsAvailable || questChanged.PreviousState == QuestState.Active)
		{
			return;
		}

		if (m_notification.isPlaying)
		{
			// Already playing, skip the notification.
			return;
		}

		if (DorvoriaQuestContext.SceneBinding != null)
		{
			if (DorvoriaQuestContext.SceneBinding.SubmarineInterior.Contains(transform.position))
			{
				// It's inside the submarine, skip the notification.
				return;
			}
		}

		// The looked-up components are kept in the ref fields, and the train check applies only
		// when this crew member owns a drillship.
		if (gameObject.TryCacheComponent(ref m_trainCrewMemeber) && m_trainCrewMemeber.OwnedDrillship != null)
		{
			if (m_trainCrewMemeber.OwnedDrillship.TryCacheComponent(ref m_trainWagons) && m_trainWagons.Contains(transform.position))
			{
				// It's on the train, skip the notification.
				return;
			}
		}

		m_notification.Play();
	}
}
