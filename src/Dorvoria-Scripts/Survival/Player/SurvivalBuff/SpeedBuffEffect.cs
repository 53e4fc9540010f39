/*
 * Turns a speed effect on for a limited time when a SpeedBuffEvent arrives, and schedules it to
 * turn off when that time runs out. The end time is kept so that the buff can be saved and
 * restored. Only a buff with time left is saved, and loading it starts a new timer for the
 * remaining seconds.
 */
using Rock.Attributes;
using Rock.Persistent;
using Rock.Persistent.Data;
using Rock.Scheduling;
using UnityEngine;

public class SpeedBuffEffect : EventHandlerBehaviour<SpeedBuffEvent>, IPersistentBehaviour<DataSpeedBuff>, IPersistentSaveCondition
{
	[NotNull]
	[SerializeField]
	[Tooltip("The speed buff effect synchronizer")]
	private EffectSync m_speedEffectSync;

	private long m_scheduledVersion;

	private float m_currentEndTime;

	public float CurrentEndTime => m_currentEndTime;

	protected override void OnDisable()
	{
		base.OnDisable();
		m_speedEffectSync.enabled = false;
	}

	protected override void OnEvent(SpeedBuffEvent args)
	{
		m_speedEffectSync.enabled = true;
		// Example: an event with EffectTime 10 at Time.time 5 sets the end to 15.
		m_currentEndTime = Time.time + args.EffectTime;
		// The counter goes up before each new schedule, and the scheduler gets a reference to it.
		m_scheduledVersion++;
		this.OnUpdate(args.EffectTime, delegate(SpeedBuffEffect s)
		{
			s.m_speedEffectSync.enabled = false;
		}, (SpeedBuffEffect s) => ref s.m_scheduledVersion);
	}

	bool IPersistentSaveCondition.ShouldSave()
	{
		// A buff that has already run out reports false, so it is not saved.
		return m_currentEndTime > Time.time;
	}

	void IPersistentBehaviourBase<DataSpeedBuff>.Save(DataSpeedBuff data)
	{
		// Example: with an end time of 15 and a save at 12, the saved value is 3 seconds.
		data.RemainingBuffTime = m_currentEndTime - Time.time;
	}

	void IPersistentBehaviour<DataSpeedBuff>.Load(DataSpeedBuff data)
	{
		m_speedEffectSync.enabled = true;
		m_scheduledVersion++;
		m_currentEndTime = Time.time + data.RemainingBuffTime;
		this.OnUpdate(data.RemainingBuffTime, delegate(SpeedBuffEffect s)
		{
			s.m_speedEffectSync.enabled = false;
		}, (SpeedBuffEffect s) => ref s.m_scheduledVersion);
	}
}
