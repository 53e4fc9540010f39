/*
 * Turns a set of behaviours on only while every IFunctionalCondition on the same object reports
 * functional. Conditions are gathered in Awake and the initial state is applied in Start. Each
 * condition then gets this component as its owner, so its changes call back into
 * OnConditionChanged.
 */
using JetBrains.Annotations;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

[DisallowMultipleComponent]
public class Functional : MonoBehaviour, IFunctional
{
    [SerializeField, Tooltip("Component which are toggled on/off when functionality changes")]
    private Behaviour[] m_toggledComponents = null!;

    private IFunctionalCondition[] m_conditions = null!;
    private bool m_isFunctional;

    public ArrayReader<IFunctionalCondition> Conditions => m_conditions;
    public bool IsFunctional => m_isFunctional;

    [Display] private IEnumerable<Component> Editor_Conditions => GetComponents<IFunctionalCondition>().Select(s => s as Component);

    private void Awake()
    {
        m_conditions = GetComponents<IFunctionalCondition>();
    }

    private void Start()
    {
        m_isFunctional = CheckFunctionality();
        OnIsFunctionalChanged();

        foreach (var cond in m_conditions)
        {
            cond.Condition.SetOwner(this);
        }
    }

    private bool CheckFunctionality()
    {
        foreach (var cond in m_conditions)
        {
            if (!cond.Condition.IsFunctional)
            {
                return false;
            }
        }

        // No conditions means functional.
        return true;
    }

    void IFunctional.OnConditionChanged(FunctionalCondition condition)
    {
        // When the component is already off and the changed condition went off too, nothing can
        // turn it on, so the recheck is skipped.
        if (m_isFunctional || condition.IsFunctional)
        {
            UpdateState();
        }
    }

    public void UpdateState()
    {
        var isActive = CheckFunctionality();

        // Toggled components are only touched when the result changes.
        if (isActive != m_isFunctional)
        {
            m_isFunctional = isActive;
            OnIsFunctionalChanged();
        }
    }

    protected virtual void OnIsFunctionalChanged()
    {
        foreach (var component in m_toggledComponents)
        {
            if (component != null)
            {
                component.enabled = m_isFunctional;
            }
        }
    }
}
