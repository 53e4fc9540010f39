/*
 * Lets quest code add a task action in one call, with zero to four format arguments, optional
 * progress, optional player targeting and a marker. The marker is either a ready TaskMarkerData or
 * one built by QuestExtensions.GetMarker from a NetworkIdentity or Component. The overloads
 * forward to one another until they reach the four-argument TaskMarkerData form. That form unpacks
 * the QuestActionsInfo into its QuestActions list and source behaviour, and the last overload
 * packs everything into a TaskActionData. Format arguments that are not given are filled with
 * default.
 */
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Networking;
using Random =
	Unity.Mathematics.Random;

public static class QuestActionExtensions {
	/// <summary>
	/// Turns the identity into a marker for this description and keeps the player targeting, ending
	/// in the overload that takes no format arguments.
	/// </summary>
	public static void Add(this QuestActionsInfo actions, TaskDescription desc, Progress progress, NetworkIdentity target, TaskActionPlayers players = default) {
		Add(actions, desc, progress, QuestExtensions.GetMarker(desc, target), players);
	}

	// Forms the tasks call with fewer or named arguments: progress and marker object may be left out
	public static void Add(this QuestActionsInfo actions, TaskDescription desc, Progress progress = default, NetworkIdentity identity = null) =>
		Add(actions, desc, progress, QuestExtensions.GetMarker(desc, identity));

	/// <summary>
	/// Unity's bool conversion on the component sends a missing or destroyed component as a null
	/// identity instead of throwing on GetComponent.
	/// </summary>
	public static void Add(this QuestActionsInfo actions, TaskDescription desc, Progress progress, Component targetObject) =>
		Add(actions, desc, progress, targetObject ? targetObject.GetComponent<NetworkIdentity>() : null);

	public static void Add(this QuestActionsInfo actions, TaskDescription desc, in TaskMarkerData marker, Progress progress = default) =>
		Add(actions, desc, progress, marker);

	public static void Add(this QuestActionsInfo actions, TaskDescription desc, TaskActionArgument formatArg, Progress progress = default, NetworkIdentity identity = null) =>
		Add(actions, desc, formatArg, progress, QuestExtensions.GetMarker(desc, identity));

	public static void Add(this QuestActionsInfo actions, TaskDescription desc, TaskActionArgument formatArg, in TaskMarkerData markerData, Progress progress = default) =>
		Add(actions, desc, formatArg, progress, markerData);

	/// <summary>
	/// The cast picks the NetworkIdentity overload, so the marker comes from GetMarker with a null
	/// identity while the target players are still passed on.
	/// </summary>
	public static void Add(this QuestActionsInfo actions, TaskDescription desc, TaskActionArgument formatArg, TaskActionPlayers target, Progress progress = default) =>
		Add(actions, desc, formatArg, progress, (NetworkIdentity)null, target);

	public static void Add(this QuestActionsInfo actions, TaskDescription desc, TaskActionArgument formatArg1, TaskActionArgument formatArg2, Progress progress = default, NetworkIdentity identity = null) =>
		Add(actions, desc, formatArg1, formatArg2, progress, QuestExtensions.GetMarker(desc, identity));

	public static void Add(this QuestActionsInfo actions, TaskDescription desc, TaskActionArgument formatArg1, TaskActionArgument formatArg2, TaskActionArgument formatArg3, TaskActionArgument formatArg4, Progress progress = default, NetworkIdentity identity = null) =>
		Add(actions, desc, formatArg1, formatArg2, formatArg3, formatArg4, progress, QuestExtensions.GetMarker(desc, identity));

	/// <summary>
	/// The overloads from here to the final one fill the missing format arguments and markers the
	/// same way, differing only in how many arguments they take.
	/// </summary>
	public static void Add(this QuestActionsInfo actions, TaskDescription desc, TaskActionArgument formatArg, Progress progress, NetworkIdentity marker, TaskActionPlayers players = default) {
		Add(actions, desc, formatArg, progress, QuestExtensions.GetMarker(desc, marker), players);
	}

	public static void Add(this QuestActionsInfo actions, TaskDescription desc, TaskActionArgument formatArg1, TaskActionArgument formatArg2, 
		Progress progress, NetworkIdentity marker, TaskActionPlayers players = default) {
			Add(actions, desc, formatArg1, formatArg2, progress, QuestExtensions.GetMarker(desc, marker), players);
	}

	public static void Add(
		this QuestActionsInfo actions, TaskDescription desc, TaskActionArgument formatArg1, TaskActionArgument formatArg2, TaskActionArgument formatArg3,
		Progress progress, 
		NetworkIdentity marker, TaskActionPlayers players = default) {
			Add(actions, desc, formatArg1, formatArg2, formatArg3, progress, QuestExtensions.GetMarker(desc, marker), players);
	}

	public static void Add(
			this QuestActionsInfo actions, TaskDescription desc, TaskActionArgument formatArg1, TaskActionArgument formatArg2, TaskActionArgument formatArg3, TaskActionArgument formatArg4,
			Progress progress, 
			NetworkIdentity marker, TaskActionPlayers players = default) {
				Add(actions, desc, formatArg1, formatArg2, formatArg3, formatArg4, progress, QuestExtensions.GetMarker(desc, marker), players);
	}

	public static void Add(this QuestActionsInfo actions, TaskDescription desc, Progress progress, in TaskMarkerData marker, TaskActionPlayers players = default) {
		// With no format arguments, all four slots go on as default.
		Add(actions, desc, default, default, default, default, progress, marker, players);
	}

	public static void Add(this QuestActionsInfo actions, TaskDescription desc, TaskActionArgument formatArg, 
		Progress progress, 
		in TaskMarkerData marker, TaskActionPlayers players = default) {
			Add(actions, desc, formatArg, default, default, default, progress, marker, players);
	}

	public static void Add(this QuestActionsInfo actions, TaskDescription desc, TaskActionArgument formatArg1, TaskActionArgument formatArg2, 
		Progress progress,
		in TaskMarkerData marker, TaskActionPlayers players = default) {
			Add(actions, desc, formatArg1, formatArg2, default, default, progress, marker, players);
	}

	public static void Add(
		this QuestActionsInfo actions, TaskDescription desc, TaskActionArgument formatArg1, TaskActionArgument formatArg2, TaskActionArgument formatArg3,
		Progress progress,
		in TaskMarkerData marker, TaskActionPlayers players = default) {
			Add(actions, desc, formatArg1, formatArg2, formatArg3, default, progress, marker, players);
	}

	public static void Add(
			this QuestActionsInfo actions, TaskDescription desc, TaskActionArgument formatArg1, TaskActionArgument formatArg2, TaskActionArgument formatArg3, TaskActionArgument formatArg4,
			Progress progress, 
			in TaskMarkerData marker, TaskActionPlayers players = default) {
		// Splits the QuestActionsInfo so the owning behaviour is recorded as the action's debug
		// source.
		Add(actions.Actions, actions.Source, desc, formatArg1, formatArg2, formatArg3, formatArg4, progress, marker, players);
	}
	public static void Add(
			this QuestActions actions, Object debugSource, TaskDescription desc, TaskActionArgument formatArg1, TaskActionArgument formatArg2, TaskActionArgument formatArg3, TaskActionArgument formatArg4,
			Progress progress, 
			in TaskMarkerData marker, TaskActionPlayers players = default) {
		// Each field is assigned one by one, which makes the struct local definitely assigned
		// without calling new.
		TaskActionData data;
		data.TaskDescription = desc;
		data.Arg0 = formatArg1;
		data.Arg1 = formatArg2;
		data.Arg2 = formatArg3;
		data.Arg3 = formatArg4;
		data.Progress = progress;
		data.Marker = marker;
		data.Players = players;
		data.DebugSource = debugSource;
		// Passing true lets already completed progress be listed, so finished tasks can still be
		// shown.
		actions.Add(data, true);
	}
}
