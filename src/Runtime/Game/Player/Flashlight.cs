/*
 * Runs the flashlight as a computer app whose on state persists, playing a toggle animation on
 * change. It is available only while the active user animation slot holds no backpack, and the
 * light shows only when on and available. A full player death turns it off instantly. Both
 * player-event subscriptions last from Awake to OnDestroy.
 */
using System;
using UnityEngine;

public class Flashlight : MonoBehaviour, IComputerAppRuntime
{
    [SerializeField, NotNull]
    private ToggleAnimation m_animation;

    [SerializeField, NotNull]
    private GameObjectEvents m_playerEvents;

    [SerializeField, NotNull]
    private ComputerAppItem m_item;

    private EventInstance<UserAnimationSlotChangedEvent> m_userAnimationSlotChangedEvent;
    private EventInstance<PlayerFullDeathEvent> m_fullDeathEvent;

    private bool m_isOn;

    public bool IsOn
    {
        get => m_isOn;
        set => SetIsOn(value);
    }

    public bool IsAvailable => m_isAvailable;

    bool IComputerAppRuntime.PersistentState => true;
    ComputerAppItem IComputerAppRuntime.Item => m_item;

    private void Awake()
    {
        m_fullDeathEvent = m_playerEvents.GetEvent<PlayerFullDeathEvent>();
        m_fullDeathEvent.Subscribe(OnFullDeath);

        m_userAnimationSlotChangedEvent = m_playerEvents.GetEvent<UserAnimationSlotChangedEvent>();
        m_userAnimationSlotChangedEvent.Subscribe(OnDeviceSlotChange);
    }

    private void OnDestroy()
    {
        m_fullDeathEvent.Unsubscribe(OnFullDeath);
        m_userAnimationSlotChangedEvent.Unsubscribe(OnDeviceSlotChange);
    }

    public void Toggle()
    {
        SetIsOn(!m_isOn);
    }

    private void SetIsOn(bool value)
    {
        // Requests are ignored while unavailable or when the value is unchanged, so the transition
        // only plays on a real change.
        if (m_isAvailable && m_isOn != value)
        {
            m_isOn = value;
            m_animation.TransitionTo(m_isOn);
        }
    }

    private void OnFullDeath(PlayerFullDeathEvent eventArgs)
    {
        m_isOn = false;
        m_animation.SetState(false);
    }

    private void OnDeviceSlotChange(UserAnimationSlotChangedEvent eventArgs)
    {
        bool isAvailable;

        if (eventArgs.ActiveUserSlots != null)
        {
            ArrayReader<ActiveUserSlots.UserSlot> slots = eventArgs.ActiveUserSlots.Slots;
            // A backpack in the active slot blocks the light; with no slot data nothing blocks it.
            isAvailable = slots.At(eventArgs.SlotIndex).Backpack == null;
        }
        else
        {
            isAvailable = true;
        }

        if (m_isAvailable != isAvailable)
        {
            m_isAvailable = isAvailable;
            m_animation.SetState(m_isOn && m_isAvailable);
        }
    }

    void IComputerAppRuntime.SetState(bool isOn, bool isInitialState, bool isLocalPlayer)
    {
        // Initial state is stored even while unavailable and applied without a transition; it
        // becomes visible when availability returns.
        if (isInitialState)
        {
            m_isOn = isOn;

            if (m_isAvailable)
            {
                m_animation.SetState(isOn);
            }
        }
        else
        {
            SetIsOn(isOn);
        }
    }

    private bool m_isAvailable = true;
}
