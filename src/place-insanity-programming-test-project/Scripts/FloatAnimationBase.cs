/*
 * Samples a weight curve by time since enabling and hands each value to the subclass.
 */
using UnityEngine;

public abstract class FloatAnimationBase : MonoBehaviour
{
	[SerializeField]
	private AnimationCurve m_weightOverTime = AnimationCurve.Linear(0f, 1f, 1f, 0f);

	private float m_time;

	protected abstract void ValueUpdated(float value);

	private void OnEnable()
	{
		m_time = 0f;
		ValueUpdated(m_weightOverTime.Evaluate(m_time));
	}

	private void Update()
	{
		// Sampled before advancing, so the first Update repeats the time-zero value.
		ValueUpdated(m_weightOverTime.Evaluate(m_time));
		m_time += Time.deltaTime;
	}

	public void SetTime(int time)
	{
		m_time = time;
	}
}
