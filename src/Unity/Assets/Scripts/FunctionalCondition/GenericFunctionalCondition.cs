/*
 * Exposes a functional condition whose IsFunctional flag simply follows whether this component is
 * enabled.
 */
using UnityEngine;

public class GenericFunctionalCondition : MonoBehaviour, IFunctionalCondition
{
	private FunctionalConditionValue m_condition = new FunctionalConditionValue();

	FunctionalCondition IFunctionalCondition.Condition => m_condition;

	private void OnEnable()
	{
		m_condition.IsFunctional = true;
	}

	private void OnDisable()
	{
		m_condition.IsFunctional = false;
	}
}
