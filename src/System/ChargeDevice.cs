/*
 * Holds a charge level from 0 to 1 that refills over time and is spent in whole charges, with the
 * level synced to clients. Its functional condition holds only while the level is below full, so a
 * Functional on the same object can be active only while recharging.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

public class ChargeDevice : NetworkBehaviour, IFunctionalCondition, IPersistentBehaviour<DataChargeDevice>
{
    [SerializeField, Tooltip("Maximum number of charges the device can hold")] private int m_maxChargeCount = 4;
    [SerializeField, Tooltip("Time it takes to refill all charges")] private float m_chargeRefillTime = 60.0f;
    [SerializeField] private UnityEvent m_chargeAdded;

    private FunctionalConditionValue m_condition = new();
    private float m_chargeLevel;

    /// <summary>
    /// Whole charges, truncated: 4 charges at level 0.6 gives 2, and ChargeProgress gives the 0.4
    /// toward the third.
    /// </summary>
    public int ChargeCount => (int)(m_maxChargeCount * m_chargeLevel);
    [Display] public float ChargeLevel { get => m_chargeLevel; set => SetChargeLevel(value); }
    public float ChargeProgress => (m_chargeLevel * m_maxChargeCount) % 1.0f;
    public FunctionalCondition Condition => m_condition;

    /// <summary>
    /// Sets the network send interval to 0.25 s.
    /// </summary>
    public ChargeDevice() => m_sendInterval = 0.25f;

    private void OnEnable()
    {
        m_condition.IsFunctional = true;
    }

    private void Update()
    {
        if (m_chargeLevel < 1.0f)
        {
            var count = ChargeCount;
            // The refill rate is 1/m_chargeRefillTime per second, so with 60 s and 4 charges each
            // charge takes 15 s.
            m_chargeLevel = Mathf.Clamp01(m_chargeLevel + (Time.deltaTime / m_chargeRefillTime));

            if (m_chargeLevel >= 1.0f)
            {
                // Only reaching full marks the state dirty here; partial refill is not sent.
                SetDirtyBit(uint.MaxValue);
            }

            // Fires once per whole charge gained.
            if (ChargeCount > count)
            {
                m_chargeAdded.Invoke();
            }
        }
        else
        {
            m_condition.IsFunctional = false;
        }
    }

    public override bool OnSerialize(NetworkWriter writer, bool initialState)
    {
        writer.WriteUNorm16(m_chargeLevel);
        return true;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        var count = ChargeCount;
        SetChargeLevel(reader.ReadUNorm16());

        // Clients raise the event only for later updates that add a whole charge.
        if (!initialState && ChargeCount > count)
        {
            m_chargeAdded.Invoke();
        }
    }

    public bool TryConsumeCharge()
    {
        if (ChargeCount > 0)
        {
            // One charge is 1/m_maxChargeCount of the level; with 4 charges, 1.0 drops to 0.75.
            SetChargeLevel(m_chargeLevel - (1 / (float)m_maxChargeCount));
            return true;
        }

        return false;
    }

    public void ConsumeCharge(int count)
    {
        // Requests above the available count are capped, and zero or negative counts do nothing.
        count = Mathf.Min(count, ChargeCount);
        if (count > 0)
        {
            SetChargeLevel(m_chargeLevel - (1 / (float)m_maxChargeCount) * count);
        }
    }

    private void SetChargeLevel(float value)
    {
        m_chargeLevel = Mathf.Clamp01(value);
        m_condition.IsFunctional = m_chargeLevel < 1.0f;
        SetDirtyBit(uint.MaxValue);
    }

    #region IPersistentBehaviour
    void IPersistentBehaviourBase<DataChargeDevice>.Save(DataChargeDevice data)
    {
        data.ChargeLevel = m_chargeLevel;
    }

    void IPersistentBehaviour<DataChargeDevice>.Load(DataChargeDevice data)
    {
        SetChargeLevel(data.ChargeLevel);
    }
    #endregion
}
