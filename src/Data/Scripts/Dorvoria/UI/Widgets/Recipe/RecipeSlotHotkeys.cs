/*
 * Steps the amount for the selected recipe slot while the increase or decrease action is held.
 * Each frame both actions are polled through one shared HoldInfo, so the action pressed most
 * recently owns the hold. The resulting step count goes to m_addSlotAction with the recipe of the
 * RecipeSlotUi above the selected UI object.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.InputSystem;

public class RecipeSlotHotkeys : MonoBehaviour
{
    struct HoldInfo
    {
        public InputAction ActiveAction;
        public double PressTime;
        public double LastUpdate;
    }
    
    [NotNull]
    [SerializeField] private InputActionReference m_increaseAmount;
    [NotNull]
    [SerializeField] private InputActionReference m_decreaseAmount;

    [SerializeField, Tooltip("Starting amount increment per second")] 
    private int m_startAmountPerSecond = 5;
    [SerializeField, Tooltip("Maximum amount increment per second")] 
    private int m_maxAmountPerSecond = 10;
    [SerializeField, Tooltip("How long does it take to reach maximum increment")] 
    private int m_maxAmountDuration = 5;
    [SerializeField, Tooltip("Initial hold before incrementing starts")] 
    private float m_initialHold = 0.4f;
    [SerializeField] 
    private UnityEvent<Recipe, int> m_addSlotAction;
    
    private HoldInfo m_holdInfo;

    private void OnEnable()
    {
        m_holdInfo = new HoldInfo();
    }

    private void Update()
    {
        AddAmount(HandleAction(m_increaseAmount, ref m_holdInfo));
        AddAmount(-HandleAction(m_decreaseAmount, ref m_holdInfo));
    }

    private int HandleAction(InputAction action, ref HoldInfo info)
    {
        if (action.triggered)
        {
            info.ActiveAction = action;
            info.PressTime = Time.timeAsDouble;
            // Pushing LastUpdate ahead by m_initialHold keeps elapsed negative, so repeats start
            // only after the initial hold.
            info.LastUpdate = Time.timeAsDouble + m_initialHold;
            return 0;
        }

        if (info.ActiveAction == action && action.IsPerformed())
        {
            double holdTime = Time.timeAsDouble - info.PressTime;
            // The rate ramps from the start value to the maximum over m_maxAmountDuration seconds,
            // and Lerp clamps it beyond that; with 5, 10 and 5, a 2.5 s hold gives 7.5 steps per
            // second.
            float amountTime = Mathf.Lerp(m_startAmountPerSecond, m_maxAmountPerSecond, (float) holdTime / m_maxAmountDuration);
            float updateInterval = 1f / amountTime;
            
            float elapsed = (float) (Time.timeAsDouble - info.LastUpdate);
            if (elapsed > updateInterval)
            {
                info.LastUpdate = Time.timeAsDouble;
                // Several steps can be due after a long frame: 0.3 s elapsed at a 0.133 s interval
                // returns 2, and the remainder is dropped.
                return Mathf.FloorToInt(elapsed / updateInterval);
            }
        }

        return 0;
    }

    private void AddAmount(int amount)
    {
        if (amount != 0)
        {
            EventSystem currentEvent = EventSystem.current;
            if (currentEvent.currentSelectedGameObject.TryGetComponentInParent(out RecipeSlotUi recipeSlotUi))
            {
                m_addSlotAction?.Invoke(recipeSlotUi.Recipe, amount);
            }
        }
    }
}
