/*
 * Periodically sends the deposit caches of nearby landing sites to this player's remote client
 * while the player has the ore view open. A delayed callback runs UpdateCache after
 * m_updateInterval. That callback reschedules itself only when all checks pass, and a change of
 * player UI state also calls UpdateCache directly. On each run, sites within the configured
 * visibility distance of the player or the player's train are gathered into a static scratch list
 * and sent to the player's connection. Only the server does this, and only for non-local
 * connections.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>Periodically syncs deposit caches of landing site within proximity of associated player.</summary>
public class PlayerDepositCacheSync : NetworkBehaviour
{
	//================================================================================
	// Serialized Fields
	//================================================================================

	[NotNull, SerializeField] PlayerUiState m_playerState = default;
	[NotNull, SerializeField] TagDefinition m_oreViewTag = default;

	[NotNull, SerializeField] BoardedDrillship m_boardedDrillship = default;

	[SerializeField] float m_updateInterval = 1.0f;

	//================================================================================
	// Private Fields
	//================================================================================

	System.Action m_playerStateChangedHandler = null;

	//================================================================================
	// Properties
	//================================================================================

	bool IsMapOpened => m_playerState.ActiveStates.Contains(m_oreViewTag);

	//================================================================================
	// Unity Methods
	//================================================================================

	protected override void Reset()
	{
		// Fills m_playerState from a component on the same object when the component is reset in
		// the editor.
		base.Reset();
		TryGetComponent(out m_playerState);
	}

	void Awake()
	{
		// Cache delegate.
		m_playerStateChangedHandler = UpdateCache;
	}

	void OnEnable()
	{
		// Starts the delayed update chain. Subscribing to Changed lets opening the map trigger an
		// update at once, instead of waiting for the next interval.
		ScheduleUpdate();
		m_playerState.Changed += m_playerStateChangedHandler;
	}

	void OnDisable()
	{
		// Uses the same cached delegate instance that was added in OnEnable.
		m_playerState.Changed -= m_playerStateChangedHandler;
	}

	//================================================================================
	// Private Methods
	//================================================================================

	void ScheduleUpdate()
	{
		// We always update asynchronously to prevent the sync spikes.
		this.OnUpdate(m_updateInterval, (s) => s.UpdateCache());
	}

	void UpdateCache()
	{
		// Skips clients, players without a client connection, and the host's own local player. The
		// early return also stops the rescheduling below.
		if (NetworkServer.active == false || netIdentity.connectionToClient == null || netIdentity.connectionToClient.isLocal)
			return;

		if (IsMapOpened == false)
			return;

		// The config value is a plain distance and is squared so it can be compared with
		// sqrMagnitude. For example, 50 becomes 2500.
		float distanceSqr = GlobalConfig<GameplayConfig>.Value.MapOreMarkerVisibilityDistance;
		distanceSqr *= distanceSqr;
		// When the player is on a train, the train's travel position is used; otherwise the
		// player's own XZ position is used.
		var currentPosition = m_boardedDrillship.TrainWagons != null ? m_boardedDrillship.TrainWagons.Train.TravelPosition : transform.position.GetXZ();

		// m_tmpSites is static and shared by every instance, and is used only as scratch space
		// within this call.
		using var token = m_tmpSites.Temporary();

		foreach (var site in LandingSiteDepositCacheSync.Instances)
		{
			float sqrDistance = (currentPosition - site.transform.position.GetXZ()).sqrMagnitude;
			// The bound is inclusive, so a site exactly at the visibility distance is still sent.
			if (sqrDistance <= distanceSqr)
			{
				m_tmpSites.Add(site);
			}
		}

		LandingSiteDepositCacheSync.SendUpdate(m_tmpSites, netIdentity.connectionToClient);
		// Rescheduling happens only after a successful send, so the loop continues while the map
		// is open. Once it stops, a state change restarts it.
		ScheduleUpdate();
	}

	//================================================================================
	// Static Fields
	//================================================================================

	static readonly List<LandingSiteDepositCacheSync> m_tmpSites = new List<LandingSiteDepositCacheSync>();
}
