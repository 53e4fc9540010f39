/*
 * Forwards each sampled curve value to an inspector-assigned float event.
 */
using UnityEngine;
using UnityEngine.Events;

public class FloatAnimation : FloatAnimationBase
{
	[SerializeField]
	private UnityEvent<float> m_handler;

	protected override void ValueUpdated(float value)
	{
		m_handler.Invoke(value);
	}
}
