/*
 * Offers a "Use" action that invokes a UnityEvent with the current user, gated by the conditions
 * of the linked ActiveUsers: that component being active, its rules, and a free slot.
 */
using UnityEngine;
using UnityEngine.Events;

public class ActiveUsersCustomAction : NetworkActionBehaviour
{
    [NotNull, SerializeField] ActiveUsers m_users;
    [SerializeField] UnityEvent<GameObject> m_onUse;

    public override UseActionList Actions => m_actions.With(this);

    void ActivateAction(GameObject user)
    {
        m_onUse.Invoke(user);
    }

    /// <summary>
    /// Passes both testing and notifying to ActiveUsersConditions for m_users, so condition indices
    /// match that component's.
    /// </summary>
    class Conditions : IUseConditionList<ActiveUsersCustomAction> {
        public bool Test(ActiveUsersCustomAction instance, UseConditionMode mask, out UseConditionInfo failedCondition) {
            return ActiveUsersConditions.Instance.Test(instance.m_users, mask, out failedCondition);
        }

        public void Nofity(ActiveUsersCustomAction instance, int conditionIndex) {
            ActiveUsersConditions.Instance.Nofity(instance.m_users, conditionIndex);
        }
    }

    static readonly UseActionList<ActiveUsersCustomAction> m_actions = new UseActionList<ActiveUsersCustomAction>
    {
        { "Use", new Conditions(), instance => instance.ActivateAction(CurrentUserContext.Current) }
    };

}
