/*
 * Defines named, condition-checked actions on networked behaviours and the three messages that
 * carry them between client and server. A client calling Use validates locally and sends a command
 * message. The server re-validates the command, runs the server delegate, and answers the caller
 * with a response message holding either success or the failing condition's index. It then
 * broadcasts an rpc message, which runs the rpc delegate and any per-action subscribers. An
 * action's id is its position in the action list, and each message finds the target behaviour by
 * its identity plus component index.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public abstract class UseAction
{
	public readonly string Name;
	public readonly string DebugName;

	public abstract Type Type { get; }
	
	/// <summary>
	/// Reads the abstract Type inside the base constructor; this works because UseAction&lt;T&gt;
	/// returns typeof(T) without touching its own fields. For a T named Door and name "Open",
	/// DebugName becomes "UseAction&lt;Door&gt;_Open".
	/// </summary>
	public UseAction(string name)
	{
		var type = Type;
		Name = name;
		DebugName = $"{nameof(UseAction)}<{type.Name}>_{name}";
	}
	
	public abstract UseState GetState(NetworkActionBehaviour behaviour, GameObject user);
	public abstract bool Use(NetworkActionBehaviour behaviour, int actionId, GameObject user);
	
	#region Internals
	protected abstract void CmdUse(NetworkConnection sender, int actionId, NetworkActionBehaviour behaviour);
	protected abstract void TargetResponse(NetworkActionBehaviour behaviour, int actionId, int conditionIndex);
	protected abstract void OnRpc(NetworkActionBehaviour behaviour, int actionId);

	public static bool TryGetAction(NetworkActionBehaviour behaviour, int actionId, out UseAction action)
	{
		if (behaviour.Actions.TryGetAction(actionId, out action))
			return true;
		
		action = null;
		return false;
	}

	/// <summary>
	/// Resolves an id from an incoming message and checks that the behaviour's runtime type matches
	/// the action's T. On a miss or a type mismatch it logs and returns null, and the Invoke
	/// methods then skip the call through the null-conditional.
	/// </summary>
	private static UseAction GetAction(NetworkActionBehaviour behaviour, int actionId)
	{
		if (!behaviour.Actions.TryGetAction(actionId, out var action))
		{
			Debug.LogError($"{nameof(UseAction)} not found {behaviour}, action id {actionId}", behaviour.gameObject);
			return null;
		}

		if (!behaviour.GetType().Is(action.Type))
		{
			Debug.LogError($"{nameof(UseAction)} found {action.DebugName}, but has different type {action.Type}, behaviour type {behaviour}, action id {actionId}", behaviour.gameObject);
			return null;
		}

		return action;
	}
	
	public static void InvokeCommand(NetworkActionBehaviour behaviour, int actionId, NetworkConnection sender)
	{
		GetAction(behaviour, actionId)?.CmdUse(sender, actionId, behaviour);
	}

	public static void InvokeResponse(NetworkActionBehaviour behaviour, int actionId, int conditionIndex)
	{
		GetAction(behaviour, actionId)?.TargetResponse(behaviour, actionId, conditionIndex);
	}
	
	public static void InvokeRpc(NetworkActionBehaviour behaviour, int actionId)
	{
		GetAction(behaviour, actionId)?.OnRpc(behaviour, actionId);
	}
	#endregion
}

public struct UseActionCommandMessage : INetworkCall, INetworkSerializable
{
	public NetworkIdentity Identity;
	public int ComponentIndex;
	public int ActionId;
	
	/// <summary>
	/// Registers the message under id 72 at runtime load, so it is known before any Send or receive
	/// happens.
	/// </summary>
	[RuntimeInitializeOnLoadMethod]
	private static void Init()
	{
		CommandMessage.Register<UseActionCommandMessage>(72);
	}
	
	public void Serialize(NetworkWriter writer)
	{
		writer.WriteNetworkIdentity(Identity);
		writer.WritePackedUInt32((uint)ComponentIndex);
		writer.WritePackedUInt32((uint)ActionId);
	}

	public void Deserialize(NetworkReader reader)
	{
		Identity = reader.ReadNetworkIdentity();
		ComponentIndex = (int)reader.ReadPackedUInt32();
		ActionId = (int)reader.ReadPackedUInt32();
	}

	/// <summary>
	/// Each message carries the behaviour's network identity plus its component index, so the
	/// receiver can locate the same component.
	/// </summary>
	public static void SendCommand(NetworkActionBehaviour instance, int actionId, string debugName)
	{
		UseActionCommandMessage msg;
		msg.Identity = instance.netIdentity;
		msg.ComponentIndex = NetworkActionBehaviour.GetComponentIndex(instance);
		msg.ActionId = actionId;

		CommandMessage.Send(ref msg, instance.GetNetworkChannel());
	}

	/// <summary>
	/// Runs on the receiving side of the command; the sender's connection is passed on so CmdUse
	/// can look up the player who asked.
	/// </summary>
	public void OnReceive(NetworkConnection sender)
	{
		if (NetworkActionBehaviour.TryGet(Identity, ComponentIndex, out var instance))
			UseAction.InvokeCommand(instance, ActionId, sender);
	}
}

public struct UseActionResponseMessage : INetworkCall, INetworkSerializable
{
	public NetworkIdentity Identity;
	public int ComponentIndex;
	public int ActionId;
	public int ConditionIndex;

	[RuntimeInitializeOnLoadMethod]
	private static void Init()
	{
		RpcMessage.Register<UseActionResponseMessage>(73);
	}
	
	public void Serialize(NetworkWriter writer)
	{
		writer.WriteNetworkIdentity(Identity);
		writer.WritePackedUInt32((uint)ComponentIndex);
		writer.WritePackedUInt32((uint)ActionId);
		// Success travels as -1, which can't be packed as unsigned, so the index is shifted up by
		// one. For example, -1 is sent as 0 and condition 2 is sent as 3.
		writer.WritePackedUInt32((uint)(ConditionIndex + 1));
	}

	public void Deserialize(NetworkReader reader)
	{
		Identity = reader.ReadNetworkIdentity();
		ComponentIndex = (int)reader.ReadPackedUInt32();
		ActionId = (int)reader.ReadPackedUInt32();
		// Reverses the shift made in Serialize, so 0 turns back into -1 (success).
		ConditionIndex = (int)reader.ReadPackedUInt32() - 1;
	}
	
	/// <summary>
	/// Goes only to the given connection, unlike UseActionRpcMessage, which is addressed by the
	/// identity.
	/// </summary>
	public static void Send(NetworkConnection target, NetworkActionBehaviour instance, int actionId, int conditionIndex, string debugName)
	{
		UseActionResponseMessage msg;
		msg.Identity = instance.netIdentity;
		msg.ComponentIndex = NetworkActionBehaviour.GetComponentIndex(instance);
		msg.ActionId = actionId;
		msg.ConditionIndex = conditionIndex;
		
		RpcMessage.Send(ref msg, target, instance.GetNetworkChannel());
	}

	public void OnReceive(NetworkConnection sender)
	{
		if (NetworkActionBehaviour.TryGet(Identity, ComponentIndex, out var instance))
			UseAction.InvokeResponse(instance, ActionId, ConditionIndex);
	}
}

public struct UseActionRpcMessage : INetworkCall, INetworkSerializable
{
	public NetworkIdentity Identity;
	public int ComponentIndex;
	public int ActionId;

	[RuntimeInitializeOnLoadMethod]
	private static void Init()
	{
		RpcMessage.Register<UseActionRpcMessage>(74);
	}
	
	public void Serialize(NetworkWriter writer)
	{
		writer.WriteNetworkIdentity(Identity);
		writer.WritePackedUInt32((uint)ComponentIndex);
		writer.WritePackedUInt32((uint)ActionId);
	}

	public void Deserialize(NetworkReader reader)
	{
		Identity = reader.ReadNetworkIdentity();
		ComponentIndex = (int)reader.ReadPackedUInt32();
		ActionId = (int)reader.ReadPackedUInt32();
	}
	
	/// <summary>
	/// The channel comes from the action's RpcChannel rather than from the behaviour's network
	/// channel.
	/// </summary>
	public static void Send(NetworkActionBehaviour instance, int actionId, string debugName, int channel)
	{
		UseActionRpcMessage msg;
		msg.Identity = instance.netIdentity;
		msg.ComponentIndex = NetworkActionBehaviour.GetComponentIndex(instance);
		msg.ActionId = actionId;

		RpcMessage.Send(ref msg, instance.netIdentity, channel);
	}

	public void OnReceive(NetworkConnection sender)
	{
		if (NetworkActionBehaviour.TryGet(Identity, ComponentIndex, out var instance))
			UseAction.InvokeRpc(instance, ActionId);
	}
}

/// <summary>
/// Binds conditions and delegates to one behaviour type T. ServerCommand is required. Response and
/// Rpc may be null, and each null check below skips its step.
/// </summary>
public class UseAction<T> : UseAction where T : NetworkActionBehaviour
{
	public readonly IUseConditionList<T> Conditions;
	public readonly Action<T> ServerCommand;
	public readonly Action<T> Response;
	public readonly Action<T> Rpc;
	public readonly int RpcChannel;

	public override Type Type => typeof(T);
	
	private UseAction(string name, IUseConditionList<T> conditions, Action<T> serverCommand, Action<T> commandResponse, Action<T> rpc, int rpcChannel) : base(name)
	{
		Conditions = conditions;
		ServerCommand = serverCommand;
		Response = commandResponse;
		Rpc = rpc;
		RpcChannel = rpcChannel;
	}

	public static UseAction<T> Create(string name, IUseConditionList<T> conditions, Action<T> serverAction)
	{
		return new UseAction<T>(name, conditions, serverAction, null, null, 1);
	}
	
	public static UseAction<T> Create(string name, IUseConditionList<T> conditions, Action<T> serverAction, Action<T> clientAction, Action<T> rpc, int rpcChannel)
	{
		return new UseAction<T>(name, conditions, serverAction, clientAction, rpc, rpcChannel);
	}

	public UseState GetState(T instance, GameObject user)
	{
		return Conditions.GetState(instance, user);
	}
	
	/// <summary>
	/// On a server, which includes a host, a successful validation runs everything in place and
	/// returns true. On a client, true means only that the command was sent, not that it ran. A
	/// server that fails validation falls through to the final false.
	/// </summary>
	public bool Use(T instance, int actionId, GameObject user)
	{
		var isServer = instance.isServer;
		if (isServer && Conditions.Validate(instance, user, UseConditionMode.All, UseConditionMode.Access | UseConditionMode.Server))
		{
			using (var ctx = new CurrentUserContext(user))
			{
				ServerCommand.Invoke(instance);

				// A host receives no response message for its own call, so the client-side
				// response runs here directly.
				if (Response != null && instance.isClient)
					Response.Invoke(instance);
			}
			
			// The rpc goes out only if there is a delegate or an event subscriber for this id. On
			// a host, OnRpc is also run locally before the message is sent.
			if (Rpc != null || instance.GetEvents(false)?.HasSubscriber(actionId) == true)
			{
				if(instance.isClient)
					OnRpc(instance, actionId);
				
				UseActionRpcMessage.Send(instance, actionId, DebugName, RpcChannel);
			}
			
			return true;
		}

		// A client may act only for its local player, because the server resolves the user from
		// the connection rather than from this argument.
		if (!isServer && user != Player.Local)
		{
			Debug.LogError($"Client called use on '{instance.gameObject.name}' with other object than {nameof(Player)}.{nameof(Player.Local)}: {user.gameObject.name}", user);
			return false;
		}
		
		if(!isServer && Conditions.Validate(instance, user, UseConditionMode.Enable | UseConditionMode.Access, UseConditionMode.Access))
		{
			UseActionCommandMessage.SendCommand(instance, actionId, DebugName);
			return true;
		}
		
		return false;
	}
	
	#region Internals

	public override UseState GetState(NetworkActionBehaviour behaviour, GameObject user)
	{
		return GetState((T)behaviour, user);
	}

	public override bool Use(NetworkActionBehaviour behaviour, int actionId, GameObject user)
	{
		return Use((T)behaviour, actionId, user);
	}

	/// <summary>
	/// Server handler for a client command. The user comes from the sender's connection, and a
	/// missing player just logs without replying. Conditions are checked again here, regardless of
	/// the client's check.
	/// </summary>
	protected override void CmdUse(NetworkConnection sender, int actionId, NetworkActionBehaviour behaviour)
	{
		var instance = (T)behaviour;
		
		if (!sender.TryGetPlayer(out var user))
		{
			Debug.LogWarning($"Remote action, user for connection {sender} not found", behaviour.gameObject);
		}
		else if (Conditions.Validate(instance, user, UseConditionMode.All, out var condition))
		{
			using (var ctx = new CurrentUserContext(user))
			{
				ServerCommand.Invoke((T)behaviour);
			}
			
			// Success is reported as condition index -1, and only when there is a client response
			// to run.
			if (Response != null)
				UseActionResponseMessage.Send(sender, instance, actionId, -1, DebugName);
			
			if (Rpc != null || behaviour.GetEvents(false)?.HasSubscriber(actionId) == true)
			{
				if(instance.isClient)
					OnRpc(instance, actionId);
				
				UseActionRpcMessage.Send(instance, actionId, DebugName, RpcChannel);
			}
		}
		else
		{
			Debug.LogWarning($"Server validation failed for user {user}, condition {condition.DebugName}", behaviour.gameObject);
			// Sends the failing condition's index back so the client can show why the use was
			// refused.
			UseActionResponseMessage.Send(sender, instance, actionId, condition.Index, DebugName);
		}
	}

	/// <summary>
	/// A non-negative index means validation failed, so the matching condition is notified. -1
	/// means success and runs Response.
	/// </summary>
	protected override void TargetResponse(NetworkActionBehaviour behaviour, int actionId, int conditionIndex)
	{
		using (var ctx = new CurrentUserContext(CommandContext.Player))
		{
			if (conditionIndex >= 0)
				Conditions.Nofity((T)behaviour, conditionIndex);
			else
				Response.Invoke((T)behaviour);
		}
	}
	
	protected override void OnRpc(NetworkActionBehaviour behaviour, int actionId)
	{
		// Subscribers receive an Element that rebuilds the same action, id and behaviour, so they
		// can query or use the action again.
		using (var ctx = new CurrentUserContext(CommandContext.Player))
		{
			Rpc?.Invoke((T)behaviour);

			var events = behaviour.GetEvents(false);
			if (events == null)
				return;

			events.Raise(new UseActionList.Element(this, actionId, behaviour));
		}
	}
	#endregion
}

/// <summary>
/// Holds handler lists keyed by action id. A list is created on first Subscribe and stays in place
/// after it becomes empty.
/// </summary>
public class UseEventStore
{
	private ArrayStore<List<EventHandler<UseActionList.Element>>> m_store = new ArrayStore<List<EventHandler<UseActionList.Element>>>(4);

	public void Subscribe(int actionId, EventHandler<UseActionList.Element> handler)
	{
		var list = m_store.GetValueOrDefault(actionId);
		if (list == null)
		{
			list = new List<EventHandler<UseActionList.Element>>();
			m_store[actionId] = list;
		}

		list.Add(handler);
	}
	
	public void Unsubscribe(int actionId, EventHandler<UseActionList.Element> handler)
	{
		var list = m_store.GetValueOrDefault(actionId);
		list?.Remove(handler);
	}
	
	public void Raise(UseActionList.Element element)
	{
		var list = m_store.GetValueOrDefault(element.ActionId);
		if(list == null)
			return;
		
		// Iterates a snapshot, so handlers may subscribe or unsubscribe during a raise without
		// breaking the loop.
		foreach (var action in list.ToArray())
			action(element);
	}

	/// <summary>
	/// Checked before sending an rpc, so an action with no Rpc delegate and no subscribers sends
	/// nothing.
	/// </summary>
	public bool HasSubscriber(int actionId)
	{
		var list = m_store.GetValueOrDefault(actionId);
		return list != null && list.Count > 0;
	}
}

/// <summary>
/// A read-only view of an action list bound to one behaviour instance. Each action's id is its
/// index in that list.
/// </summary>
public struct UseActionList
{
	public readonly struct Element
	{
		private readonly UseAction m_action;
		private readonly int m_actionId;
		private readonly NetworkActionBehaviour m_instance;

		/// <summary>
		/// A default Element has a null action. IsNull and IsValid guard the members below, which
		/// dereference it.
		/// </summary>
		public bool IsNull => m_action == null;
		public bool IsValid => m_action != null;
		public int ActionId => m_actionId;
		public string Name => m_action.Name;
		public string DebugName => m_action.DebugName;

		public event EventHandler<UseActionList.Element> RpcEvent
		{
			// Adding uses GetEvents(), while removing and raising use GetEvents(false) and
			// tolerate a null store.
			add => m_instance.GetEvents().Subscribe(m_actionId, value);
			remove => m_instance.GetEvents(false)?.Unsubscribe(m_actionId, value);
		}

		public Element(UseAction action, int actionId, NetworkActionBehaviour instance)
		{
			m_action = action;
			m_actionId = actionId;
			m_instance = instance;
		}

		public UseState GetState(GameObject user)
		{
			return m_action.GetState(m_instance, user);
		}
		
		public bool Use(GameObject user)
		{
			return m_action.Use(m_instance, m_actionId, user);
		}

		public void RaiseRpc()
		{
			m_instance.GetEvents(false)?.Raise(this);
		}
	}
	
	private readonly ListReader<UseAction> m_list;
	private readonly NetworkActionBehaviour m_instance;

	public int Count => m_list.Count;
	public Element this[int index] => new Element(m_list[index], index, m_instance);
	public ListReader<UseAction> Actions => m_list;
	
	/// <summary>
	/// Has no instance, so Elements built from it carry a null behaviour. With an empty list,
	/// though, no lookup succeeds.
	/// </summary>
	public static readonly UseActionList Empty = new UseActionList(ListReader<UseAction>.Empty, null);
	
	private UseActionList(ListReader<UseAction> list, NetworkActionBehaviour instance)
	{
		m_list = list;
		m_instance = instance;
	}

	public static UseActionList Create<T>(UseActionList<T> list, T instance) where T : NetworkActionBehaviour
	{
		return new UseActionList(list.Actions, instance);
	}
	
	/// <summary>
	/// An unknown name logs an error and reports Disabled rather than throwing.
	/// </summary>
	public UseState GetState(string actionName, GameObject user)
	{
		if (TryGetAction(actionName, out var action))
			return action.GetState(user);
		
		Debug.LogError("Unknown action name " + actionName);
		return UseState.Disabled;
	}
	
	public bool Use(string actionName, GameObject user)
	{
		if (TryGetAction(actionName, out var action))
			return action.Use(user);
		
		Debug.LogError("Unknown action name " + actionName);
		return false;
	}
	
	public bool Use(int actionId, GameObject user)
	{
		return TryGetAction(actionId, out var action) && new Element(action, actionId, m_instance).Use(user);
	}

	/// <summary>
	/// The uint cast also rejects negative ids: -1 becomes 4294967295, which is never below Count.
	/// </summary>
	public bool TryGetAction(int actionId, out UseAction action)
	{
		if ((uint)actionId < m_list.Count)
		{
			action = m_list[actionId];
			return true;
		}

		action = null;
		return false;
	}
	
	/// <summary>
	/// Linear scan by name. If names repeat, the first match wins and its index becomes the action
	/// id.
	/// </summary>
	public bool TryGetAction(string actionName, out Element action)
	{
		for (int i = 0; i < m_list.Count; i++)
		{
			var x = m_list[i];
			if (x.Name == actionName)
			{
				action = new Element(x, i, m_instance);
				return true;
			}
		}

		action = default;
		return false;
	}
}

/// <summary>
/// Builds the per-type action definitions. Adding order fixes each action id, so inserting or
/// reordering changes the ids that messages carry.
/// </summary>
public class UseActionList<T> : IEnumerable<UseAction> where T : NetworkActionBehaviour
{
	private List<UseAction> m_actions = new List<UseAction>();

	public int Count => m_actions.Count;
	public UseAction<T> this[int index]
	{
		get => (UseAction<T>)m_actions[index];
		set => m_actions[index] = value;
	}
	public ListReader<UseAction> Actions => m_actions;
	public UseActionList With(T instance) => UseActionList.Create(this, instance);

	public void Add(UseAction<T> action)
	{
		m_actions.Add(action);
	}

	public void Add(string name, IUseConditionList<T> conditions, Action<T> serverAction)
	{
		Add(name, conditions, serverAction, null);
	}
	
	public void Add(string name, IUseConditionList<T> conditions, Action<T> serverAction, Action<T> clientAction)
	{
		Add(name, conditions, serverAction, clientAction, null);
	}
	
	/// <summary>
	/// The rpc channel defaults to 1, the same value the three-argument Create uses.
	/// </summary>
	public void Add(string name, IUseConditionList<T> conditions, Action<T> serverAction, Action<T> clientAction, Action<T> rpcAction, int rpcChannel = 1)
	{
		Add(UseAction<T>.Create(name, conditions, serverAction, clientAction, rpcAction, rpcChannel));
	}
	
	/// <summary>
	/// Rebuilds each action for the derived type U from the same name, conditions and delegates.
	/// The copies are appended, so their ids shift by the number of actions U's list already holds.
	/// </summary>
	public void CopyTo<U>(UseActionList<U> list) where U : class, T
	{
		foreach (UseAction<T> x in m_actions)
			list.Add(x.Name, x.Conditions, x.ServerCommand, x.Response, x.Rpc, x.RpcChannel);
	}

	#region Iterators
	/// <summary>
	/// Returning List's struct enumerator lets foreach over this type avoid allocating an
	/// enumerator.
	/// </summary>
	public List<UseAction>.Enumerator GetEnumerator() => m_actions.GetEnumerator();
	IEnumerator<UseAction> IEnumerable<UseAction>.GetEnumerator() => GetEnumerator();
	IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	#endregion
}
