/*
 * Moves a deposit's whole yield straight into the player's inventory on the server, tags the
 * mining event as a player pick and sends it out. Pickup is offered only while the deposit has
 * yield.
 */
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Component that handles direct pickup of ore from the deposit by player
/// </summary>
public class DepositPicking : Pickable
{
	public IDeposit Deposit => (IDeposit)m_deposit;

	[SerializeField, RefType(typeof(IDeposit))]
	private MonoBehaviour m_deposit;

	protected override void Reset()
	{
		base.Reset();
		// Uses this object's IDeposit component if there is one, otherwise leaves the field null.
		m_deposit = TryGetComponent<IDeposit>(out var deposit) ? (MonoBehaviour)deposit : null;
	}

	protected override bool CanBePickedUp(GameObject player) => Deposit.Yield > 0;

	protected override void ServerPickup(GameObject player)
	{
		if (Deposit.Yield > 0 && player.TryGetComponent(out Inventory inventory))
		{
			var evnt = Deposit.Mine(Deposit.Yield, 1.0f, player.GetComponent<NetworkIdentity>(), inventory, null);
			evnt.Flags |= MiningFlags.Player;
			evnt.SendRpc();
		}
	}
}
