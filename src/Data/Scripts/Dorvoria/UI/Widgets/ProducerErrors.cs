/*
 * Shows which problem is stopping a Producer by activating at most one indicator object per frame.
 * GetError picks a single error in priority order. There is none when the queue is empty or no
 * recipe is active; otherwise a stopped producer wins when m_offIsError is set, and then the
 * producer's state decides. ProductionUnitMissing is split by the energy of the parent
 * TrainRuntime. Update turns the chosen indicator on, every other assigned one off, and drives the
 * two summary objects.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;

public class ProducerErrors : MonoBehaviour
{    [NotNull]
    [SerializeField] private Producer m_producer;
    [SerializeField, Tooltip("When station is off and there's something in the queue, it's considered error")]
    private bool m_offIsError = true;
    [SerializeField, Tooltip("Object enabled when there's any error")]
    private GameObject m_anyError;
    [SerializeField, Tooltip("Object enabled when any error object is enabled")]
    private GameObject m_anyVisibleError;
    [SerializeField] private GameObject m_off;
    [SerializeField] private GameObject m_inputInventoryUnavailable;
    [SerializeField] private GameObject m_inputMissing;
    [SerializeField] private GameObject m_outputInventoryUnavailable;
    [SerializeField] private GameObject m_outputFull;
    [SerializeField] private GameObject m_technologyMissing;
    [SerializeField] private GameObject m_energyLow;
    /// <summary>
    /// Energy strictly below this value, for example 2.5 against 3, shows m_energyLow instead of
    /// m_productionUnitMissing.
    /// </summary>
    [SerializeField] private float m_lowEnergyThreshold = 3f;
    [SerializeField] private GameObject m_productionUnitMissing;

    /// <summary>
    /// Looked up in the parents on each enable; it is only read in the ProductionUnitMissing case.
    /// </summary>
    private TrainRuntime m_runtime;

    [DisplayPlay]
    private bool HasError => GetError(out var _);
    
    [DisplayPlay]
    private GameObject Error => GetError(out GameObject obj) ? obj : null;
    
    [DisplayPlay]
    private ProducerState State => m_producer.State;
    
    private void OnEnable()
    {
        m_runtime = GetComponentInParent<TrainRuntime>();
    }

    private void Update()
    {
        bool hasError = GetError(out GameObject errorObj);
        if (m_anyError != null)
        {
            m_anyError.SetActive(hasError);
        }
        // hasError can be true while errorObj is null, when the matching indicator field is
        // unassigned, so this object turns on only when an indicator is actually shown.
        if (m_anyVisibleError != null)
        {
            m_anyVisibleError.SetActive(errorObj != null);
        }
        
        SetObjectState(m_off, errorObj);
        SetObjectState(m_inputInventoryUnavailable, errorObj);
        SetObjectState(m_inputMissing, errorObj);
        SetObjectState(m_outputInventoryUnavailable, errorObj);
        SetObjectState(m_outputFull, errorObj);
        SetObjectState(m_technologyMissing, errorObj);
        SetObjectState(m_energyLow, errorObj);
        SetObjectState(m_productionUnitMissing, errorObj);
    }

    private static void SetObjectState(GameObject obj, GameObject errorObj)
    {
        if (obj != null)
        {
            // A null errorObj turns every assigned indicator off, because obj is non-null at this
            // point.
            obj.SetActive(obj == errorObj);
        }
    }

    private bool GetError(out GameObject errorObject)
    {
        // An idle producer is never reported, even if it is off or its state is an error state.
        if (m_producer.QueueSize == 0 || m_producer.ActiveRecipe == null)
        {
            errorObject = null;
            return false;
        }

        // Being off outranks the state, so a stopped producer with full output shows m_off, not
        // m_outputFull.
        if (!m_producer.IsRunning && m_offIsError)
        {
            errorObject = m_off;
            return true;
        }
        
        // Any state not listed here counts as no error.
        switch (m_producer.State)
        {
            case ProducerState.InputInventoryUnavailable:
                errorObject = m_inputInventoryUnavailable;
                return true;
            case ProducerState.InputMissing:
                errorObject = m_inputMissing;
                return true;
            case ProducerState.OutputFull:
                errorObject = m_outputFull;
                return true;
            case ProducerState.OutputInventoryUnavailable:
                errorObject = m_outputInventoryUnavailable;
                return true;
            case ProducerState.ProductionUnitMissing:
                errorObject = m_runtime.Energy < m_lowEnergyThreshold ? m_energyLow : m_productionUnitMissing;
                return true;
            case ProducerState.TechnologyMissing:
                errorObject = m_technologyMissing;
                return true;
        }

        errorObject = null;
        return false;
    }
}
