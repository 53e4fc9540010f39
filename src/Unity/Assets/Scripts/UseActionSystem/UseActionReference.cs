using System;
using UnityEngine;

/// <summary>
/// Reference to use action provider and its action or event.
/// </summary>
/// <seealso cref="UseActionProviderForward"/>
/// <seealso cref="UseActionList" />
[Serializable]
public struct UseActionReference
{
    [SerializeField, RefType(typeof(IUseActionProvider), allowSelf: false, allowNull: true)] public Component Target;
    [SerializeField, NotNull] public string ActionName;

    /// <summary>
    /// True if <see cref="Action"/> is valid.
    /// </summary>
    public bool IsValid => Action.IsValid;

    /// <summary>
    /// <see cref="IUseActionProvider"/> with target action or event.
    /// </summary>
    public IUseActionProvider Provider => Target as IUseActionProvider;

    /// <summary>
    /// <see cref="UseActionList"/> of <see cref="Provider"/>.
    /// </summary>
    public UseActionList ActionList => Target.TryCast<IUseActionProvider>(out var actionProvider) ? actionProvider.Actions : UseActionList.Empty;

    /// <summary>
    /// <see cref="UseActionList.Element"/> with target action or event.
    /// </summary>
    public UseActionList.Element Action => TryGetAction(out var action) ? action : default;

    /// <summary>
    /// Gets <see cref="Action"/> from provider.
    /// </summary>
    /// <param name="action">
    /// Found action on success or invalid action on failed.
    /// </param>
    /// <returns>
    /// True on success, false otherwise.
    /// </returns>
    public bool TryGetAction(out UseActionList.Element action)
    {
        if (Target.TryCast<IUseActionProvider>(out var actionProvider))
        {
            return actionProvider.Actions.TryGetAction(ActionName, out action);
        }
        action = default;
        return false;
    }

    /// <summary>
    /// Replaces action references with specified data.
    /// </summary>
    public void Replace<T>(T behaviour, string actionName, GameObject errorContext)
    where T : Component, IUseActionProvider
    {
        Target = behaviour;
        ActionName = actionName;
    }

    /// <summary>
    /// Tries to find action on named provider behaviour and set references.
    /// </summary>
    public bool TryReplace<T>(T behaviour, string actionName, GameObject errorContext)
    where T : Component, IUseActionProvider
    {
        if (Load(behaviour, actionName, errorContext, out _))
        {
            Target = behaviour;
            ActionName = actionName;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Finds action by name on behaviour and display debug error on failed.
    /// </summary>
    /// <param name="provider">
    /// Provider with target action.
    /// </param>
    /// <param name="actionName">
    /// Name of action to find.
    /// </param>
    /// <param name="errorContext">
    /// Context object to set as context of error debug message on failed.
    /// </param>
    /// <param name="result">
    /// Found action on success or invalid action on failed.
    /// </param> 
    /// <returns>
    /// True on success, false otherwise.
    /// </returns>
    public static bool Load(IUseActionProvider provider, string actionName, GameObject errorContext, out UseActionList.Element result)
    {
        if (provider == null)
        {
            Debug.LogError($"UseAction target is missing on {errorContext}", errorContext);
            result = default;
            return false;
        }
        else if (!provider.Actions.TryGetAction(actionName, out result))
        {
            Debug.LogError($"UseAction '{actionName}' not found on {provider}", ((Component)provider).gameObject);
            return false;
        }
        return true;
    }
}
