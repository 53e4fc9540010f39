using UnityEngine;

/// <summary>
/// Base class for game objects with "Use" action.
/// Use target is object which can be used by player.
/// </summary>
[DisallowMultipleComponent]
public abstract class UseTarget : NetworkActionBehaviour
{
    [SerializeField, Tooltip("Maximum user distance to object")] private float m_useDistance = 10;
    [SerializeField, Tooltip("Use distance is measured from this object")] private Transform m_useLocation;
    public Transform UseLocation => m_useLocation != null ? m_useLocation : transform;

    protected static UnityEngine.GameObject CurrentUser => CurrentUserContext.Current;

    /// <summary>
    /// Condition for object visibility.
    /// </summary>
    protected static UseCondition<Behaviour> IsActive = UseConditions.IsComponentActive;

    /// <summary>
    /// Condition for user distance.
    /// </summary>
    protected static UseCondition<UseTarget> IsNear = UseConditions.IsNear<UseTarget>((x) => x.IsWithinDistance(CurrentUser));

    /// <summary>
    /// Condition lists of <see cref="UseTarget"/>.
    /// </summary>
    protected static UseConditionList<UseTarget> m_conditions = new UseConditionList<UseTarget>()
    {
        IsActive,
        IsNear,
    };

    public bool IsWithinDistance(GameObject user)
    {
        return UseConditions.IsWithinDistance(user, UseLocation, m_useDistance);
    }
}
