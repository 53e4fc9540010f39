/*
 * Base class for use targets handled on the local side. Use checks the condition list and calls
 * the subclass's LocalUse only when the check passes, while GetState reports against the same
 * conditions without acting. Subclasses swap the list by overriding Conditions.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

[DisallowMultipleComponent]
public abstract class LocalUseComponent : MonoBehaviour, IUseComponent
{
    protected static UseConditionList<LocalUseComponent> DefaultConditions;

    [SerializeField, FormerlySerializedAs("Highlight"), Tooltip("Object to highlight, when null, this gameObject is used")]
    private GameObject m_highlight;

    static LocalUseComponent()
    {
        // The shared default list holds only the component-active condition; UseOpenInventory
        // copies it into its own list.
        var conditions = new UseConditionList<LocalUseComponent>();
        conditions.Add(UseConditions.IsComponentActive);
        DefaultConditions = conditions;
    }

    /// <summary>
    /// Called when used
    /// </summary>
    protected abstract void LocalUse(GameObject user);

    protected static GameObject CurrentUser => CurrentUserContext.Current;

    /// <summary>
    /// Unity's overloaded bool test also treats a destroyed highlight object as missing, so the
    /// fallback is this gameObject.
    /// </summary>
    public virtual GameObject Highlight => m_highlight ? m_highlight : gameObject;
    protected virtual UseConditionList<LocalUseComponent> Conditions => DefaultConditions;

    public UseState GetState(GameObject user)
    {
        return Conditions.GetState(this, user);
    }

    public void Use(GameObject user)
    {
        // A failed validation simply skips LocalUse; nothing is reported to the caller.
        if(Conditions.Validate(this, user, UseConditionMode.All, UseConditionMode.Access | UseConditionMode.Server))
            LocalUse(user);
    }
}
