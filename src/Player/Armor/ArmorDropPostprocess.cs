/*
 * Plays a short screen effect when armor breaks, meaning its level goes from above zero to zero.
 * On that event it plays a sound, then each frame drives a post-process volume weight and a canvas
 * alpha from a curve. Once the curve's last key time is reached, it hides both.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class ArmorDropPostprocess : MonoBehaviour
{
	[SerializeField, Tooltip("Post process weight animation, time is absolute in seconds")] private AnimationCurve m_curve;
	[SerializeField] private Volume m_postProcessUrp;
	[SerializeField] private Canvas m_canvas;
	[SerializeField] private CanvasGroup m_canvasGroup;
	[SerializeField] private AudioPlayRandom m_audio;

	[NotNull]
	[SerializeField] private GameObjectEvents m_events;

	private RoutineRun m_routine;
	private float m_time;
	private float m_duration;
	private EventSubscriber<ArmorChangedEvent> m_armorChanged;

	private void Awake()
	{
		// Duration is the last key's time, since the curve is sampled in absolute seconds. An
		// empty curve gives 0, so the effect ends on its first tick.
		m_duration = m_curve.length > 0 ? m_curve.keys[m_curve.length - 1].time : 0f;
		m_routine = new RoutineRun(this, OnUpdate);
		m_armorChanged.Init(m_events, OnArmorChanged);
	}

	private void OnEnable()
	{
		m_armorChanged.Subscribe();
	}

	private void OnDisable()
	{
		m_armorChanged.Unsubscribe();
		// Disabling stops the routine and resets the weight, so the effect cannot stay on screen.
		m_routine.Stop();
		SetWeight(false, 0f);
	}

	private void OnArmorChanged(ArmorChangedEvent eventArgs)
	{
		if (eventArgs.OriginalArmorLevel > 0 && eventArgs.NewArmorLevel <= 0)
		{
			m_time = 0f;
			if (m_audio != null)
				m_audio.Play();
			SetWeight(true, m_curve.Evaluate(0));
			// Resetting time to 0 and restarting means a second break during playback starts the
			// effect over.
			m_routine.Restart();
		}
	}

	private object OnUpdate()
	{
		// The curve is sampled before time advances, so the first frame shows the curve at 0 and
		// the last sampled time is below the duration.
		if (m_time >= m_duration)
		{
			SetWeight(false, 0f);
			return RoutineRun.YieldBreak;
		}

		SetWeight(true, m_curve.Evaluate(m_time));

		m_time += Time.deltaTime;
		return null;
	}

	private void SetWeight(bool enabled, float weight)
	{
		if (m_canvasGroup != null)
			m_canvasGroup.alpha = weight;

		if (m_canvas != null)
			m_canvas.enabled = enabled;

		if (m_postProcessUrp != null)
		{
			m_postProcessUrp.enabled = enabled;
			m_postProcessUrp.weight = weight;
		}
	}
}
