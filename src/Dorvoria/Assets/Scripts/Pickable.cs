/*
 * Exposes one "Pickup" use action through IUseComponent, so GetState and Use both go through a
 * static action list bound to this instance. The action is gated on the component being active,
 * the user being within distance 8, and the subclass's CanBePickedUp check. When the action runs,
 * ServerPickup receives the user taken from CurrentUserContext.Current.
 */
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Object that can be pickup and destroyed
/// </summary>
public abstract class Pickable : NetworkActionBehaviour, IUseComponent
{
	private const string PickupActionName = "Pickup";

	public override UseActionList Actions => m_actions.With(this);
	UnityEngine.GameObject IUseComponent.Highlight => this.gameObject;
	UseState IUseComponent.GetState(UnityEngine.GameObject user) => this.Actions.GetState(PickupActionName, user);
	void IUseComponent.Use(UnityEngine.GameObject user) => this.Actions.Use(PickupActionName, user);

	private static readonly UseConditionList<Pickable> m_conditions = new UseConditionList<Pickable>
	{
		{ UseConditions.IsComponentActive },
		{ UseConditions.IsNear(8f) },
		{ "CanBePickedUp", UseConditionMode.Enable, x => x.CanBePickedUp(CurrentUserContext.Current), null }
	};

	/// <summary>
	/// Static initializers run in textual order, so m_conditions must stay declared above this
	/// list; otherwise it would still be null when this list is built.
	/// </summary>
	private static readonly UseActionList<Pickable> m_actions = new UseActionList<Pickable>
	{
		{ PickupActionName, m_conditions, s => s.ServerPickup(CurrentUserContext.Current) }
	};

	protected abstract bool CanBePickedUp(GameObject picker);

	protected abstract void ServerPickup(GameObject picker);
}
