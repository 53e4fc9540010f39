/*
 * Acts as an IUseActionProvider by forwarding both members to m_target. When casting the target
 * fails, it reports UseActionList.Empty and null events instead.
 */
using UnityEngine;

/// <summary>
/// Forwards <see cref="IUseActionProvider"/> implementation to another component.
/// </summary>
/// <seealso cref="UseActionReference"/>
public class UseActionProviderForward : MonoBehaviour, IUseActionProvider
{
    [SerializeField, RefType(typeof(IUseActionProvider), allowSelf: false, allowNull: true)] private Component m_target;

    /// <inheritdoc />
    public UseActionList Actions => m_target.TryCast<IUseActionProvider>(out var actionProvider) ? actionProvider.Actions : UseActionList.Empty;

    /// <inheritdoc />
    public UseEventStore GetEvents(bool create)
    {
        return m_target.TryCast<IUseActionProvider>(out var actionProvider) ? actionProvider.GetEvents(create) : null;
    }
}
