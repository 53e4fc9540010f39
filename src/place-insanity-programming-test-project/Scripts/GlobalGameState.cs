/*
 * Keeps one static snapshot of the host player's crew member, that crew member's primary drillship
 * crew, the drillship Train and its landing site. It refreshes the snapshot at the end of every
 * frame. The static constructor hooks OnUpdate into ApplicationCallbacks.EndUpdate on first use of
 * the type. OnUpdate then updates the cached struct in place and raises StateChanged when any link
 * changed. GetState forces the same refresh immediately, so callers never read a snapshot older
 * than the current call.
 */
using UnityEngine;

public struct GlobalGameState
{
	public delegate void ChangedDelegate(in GlobalGameState state);

	private static GlobalGameState m_state;

	private static bool m_dirty;

	public TrainCrewMember HostCrewMember;

	public TrainCrew PlayerDrillshipCrew;

	public Train PlayerDrillship;

	public LandingSite PlayerDrillshipLocation;

	public static event ChangedDelegate StateChanged;

	/// <summary>State as of the end of the last frame.</summary>
	public static GlobalGameState LastState => m_state;

	/// <summary>State brought up to date now (raises StateChanged when it changed).</summary>
	public static GlobalGameState GetState()
	{
		OnUpdate();
		return m_state;
	}

	static GlobalGameState()
	{
		ApplicationCallbacks.EndUpdate += OnUpdate;
	}

	private bool Update()
	{
		// Each link is derived from the one before it, so the steps must run in this order: host,
		// crew, train, location.
		bool changed = UpdateComponentSafe(Player.Host, ref HostCrewMember);
		TrainCrew trainCrew = (HostCrewMember ? HostCrewMember.PrimaryDrillship : null);
		if ((Object)PlayerDrillshipCrew != (Object)trainCrew)
		{
			PlayerDrillshipCrew = trainCrew;
			changed = true;
		}
		// Any change is OR-ed into the result, so a single changed link is enough to report a
		// change.
		changed |= UpdateComponentSafe(PlayerDrillshipCrew.GetGameObject(), ref PlayerDrillship);
		changed |= UpdateLocation(PlayerDrillship, ref PlayerDrillshipLocation);
		return changed;
	}

	private static bool UpdateComponentSafe<T>(GameObject gameObject, ref T component) where T : Component
	{
		// The component is looked up again only when the target GameObject differs from the one
		// the cached component is on. The method returns true in that case.
		GameObject current = (component ? component.gameObject : null);
		if (gameObject != current)
		{
			gameObject.TryGetComponentSafe<T>(out component);
			return true;
		}
		return false;
	}

	private static bool UpdateLocation(Train playerDrillship, ref LandingSite playerDrillshipLocation)
	{
		// Losing the drillship clears the location. A drillship with no location keeps the last
		// known site.
		if (!playerDrillship && (bool)playerDrillshipLocation)
		{
			playerDrillshipLocation = null;
			return true;
		}
		if ((bool)playerDrillship && (bool)playerDrillship.Location && (Object)playerDrillship.Location != (Object)playerDrillshipLocation)
		{
			playerDrillshipLocation = playerDrillship.Location;
			return true;
		}
		return false;
	}

	private static void OnUpdate()
	{
		// m_state.Update() is called on the static field itself, not a copy, so the refreshed
		// links persist. Handlers receive it by readonly reference.
		if (m_state.Update() || m_dirty)
		{
			m_dirty = false;
			GlobalGameState.StateChanged?.Invoke(in m_state);
		}
	}
}
