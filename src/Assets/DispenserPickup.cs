using UnityEngine;

public class DispenserPickup : NetworkActionBehaviour
{
    [NotNull]
    [SerializeField] private Dispenser m_dispenser = null;
    // index of m_slots' element in the dispenser
    [SerializeField] private int m_slotIndex = 0;

    #region UI_DEBUG
    public enum State
    {
        Default,
        Reloading,
        MissingItem
    }

    [Display]
    public Dispenser.State DispenserState => m_dispenser.GetState(m_slotIndex, out var _);

    [Display]
    public bool HasFinished
    {
        get
        {
            m_dispenser.GetState(m_slotIndex, out var hasFinished);
            return hasFinished;
        }
    }

    public bool IsPickable => m_dispenser.IsPickable(m_slotIndex);

    public bool IsItemVisible => m_dispenser.IsVisible(m_slotIndex);

    [Display("UI State")]
    public State SlotState
    {
        get
        {
            var slot = m_dispenser.Slots.At(m_slotIndex);

            // If we are animating, we are reloading
            if (slot.Animation.IsAnimating)
                return State.Reloading;

            // If it's Missing, then we cant take it
            if (slot.State == Dispenser.State.Missing)
                return State.MissingItem;

            // In default, we show item in that slot
            return State.Default;
        }
    }
    #endregion

    // use conditions

    private static UseConditionList<DispenserPickup> m_conditions;

    // actions

    private const string PickupActionName = "Pickup";
    private static UseActionList<DispenserPickup> m_actions;

    static DispenserPickup()
    {
        m_conditions = new UseConditionList<DispenserPickup>()
        {
            UseConditions.IsComponentActive,
            UseConditions.IsNear(12),
            { nameof(IsPickable), UseConditionMode.Enable, x => x.IsPickable }
        };

        m_actions = new UseActionList<DispenserPickup>()
        {
            {
                PickupActionName, m_conditions,
                s => s.ServerPickup(CurrentUserContext.Current),
                null,
                s => s.OnRpcPickup(),
                1
            }
        };
    }

    public override UseActionList Actions => m_actions.With(this);

    // Item pickup
    // Asking the server to pickup the item
    private void ServerPickup(GameObject current)
    {
        m_dispenser.OnCmdPickup(m_slotIndex, current);
    }

    // Called on clients, triggers the pickup event of the dispenser.
    private void OnRpcPickup()
    {
        m_dispenser.OnRpcPickup(m_slotIndex);
    }
}
