/*
 * Base for use conditions: subclasses implement Test for a user object and may override Notify,
 * and Mode reports the condition mode, Enable by default. The validation requires an ActiveUsers
 * component on the same object.
 */
using UnityEngine;

public abstract class UseRule : MonoBehaviour
{
    protected UseConditionMode m_mode = UseConditionMode.Enable;

    [Validate("Rule requires ActiveUsers component on the same object")]
    private bool ValidateHasActiveUsers => TryGetComponent<ActiveUsers>(out var _);

    public UseConditionMode Mode => m_mode;

    public abstract bool Test(GameObject user);
    public virtual void Notify() { }
}
