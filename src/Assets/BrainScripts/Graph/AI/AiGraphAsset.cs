/*
 * A ScriptableObject that stores an AI node graph: the root, the node list, the variable
 * definitions, the parameter bindings and the editor node positions. It also keeps a runtime
 * storage array that is never serialized. SetData rebuilds that array from nodes, variables and
 * parameters, and so does OnAfterDeserialize. Lookups read Variables[i] and Storage[i] with the
 * same index, so the two arrays are treated as parallel. Two extension classes split generic
 * access: reference types go through BoxedValue, and value types need the slot to be exactly
 * AiStorage<T>.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;

[CreateAssetMenu(menuName = "AI Graph")]
public class AiGraphAsset : ScriptableObject, ISerializationCallbackReceiver
{
	public const string NodesProperty = nameof(m_nodes);
	public const string VariablesProperty = nameof(m_variables);
	
	[SerializeReference]
	[FormerlySerializedAs("Root")]
	private AiNode m_root = null;
	[SerializeReference]
	[FormerlySerializedAs("Nodes")]
	private AiNode[] m_nodes = EmptyArray<AiNode>.Value;
	[SerializeField]
	[FormerlySerializedAs("Variables")]
	private AiStorageDefinition[] m_variables = EmptyArray<AiStorageDefinition>.Value;
	[SerializeField]
	[FormerlySerializedAs("Parameters")]
	[ElementName(nameof(AiParameterBinding.ParameterId), "{1}: {0}")]
	private AiParameterBinding[] m_parameters = EmptyArray<AiParameterBinding>.Value;
	[SerializeField]
	[FormerlySerializedAs("Positions")]
	private Vector2[] m_positions = EmptyArray<Vector2>.Value;

	/// <summary>
	/// Not serialized, so it is empty until SetData or OnAfterDeserialize runs
	/// AiGraphStorageBuilder.Build.
	/// </summary>
	private AiStorage[] m_storage = EmptyArray<AiStorage>.Value;

	public AiNode Root => m_root;
	public ArrayReader<AiNode> Nodes => m_nodes;
	public ArrayReader<AiStorageDefinition> Variables => m_variables;
	public ArrayReader<AiParameterBinding> Parameters => m_parameters;
	public ArrayReader<Vector2> Positions => m_positions;
	public ArrayReader<AiStorage> Storage => m_storage;
	/// <summary>
	/// Returns the storage array object itself, not a counter.
	/// </summary>
	public object Version => m_storage;
	
	[Validate]
	string[] ValidateParameters()
	{
		// Gives one message for each binding the builder cannot resolve, naming the node type and
		// the parameter id; an empty array means all bindings resolved.
		return m_parameters
			.Where(s => !AiGraphStorageBuilder.TryResolveParameter(s, out _))
			.Select(s => "Parameter binding error, unknown parameter " + s.Node.GetType().Name + "." + s.ParameterId).ToArray();
	}

	public bool SetData(AiNode root, AiNode[] nodes, AiStorageDefinition[] variables, AiParameterBinding[] parameters, 
		Vector2[] positions)
	{
		// A null root is allowed, but a non-null root must be one of the nodes. On failure nothing
		// is assigned, so the asset keeps its previous graph.
		if (root != null && !ArrayHelper.Contains(nodes, root))
		{
			Debug.LogError("Nodes does not contain root");
			return false;
		}

		// Storage is built before any field is assigned, so the new arrays are only stored once
		// Build has returned.
		var storage = AiGraphStorageBuilder.Build(nodes, variables, parameters);

		m_root = root;
		m_nodes = nodes;
		m_variables = variables;
		m_parameters = parameters;
		m_storage = storage;
		m_positions = positions;
		return true;
	}

	public bool TryGetVariableIndex(string id, out int index)
	{
		for (int i = 0; i < m_variables.Length; ++i)
		{
			// The first matching name wins, so a later duplicate name is never found.
			if (Variables[i].Name == id)
			{
				index = i;
				return true;
			}
		}

		// Zero is also a real index, so callers must check the return value.
		index = 0;
		return false;
	}
	
	public bool TryGetVariable(string id, out AiStorageDefinition definition, out AiStorage storage)
	{
		for (int i = 0; i < m_variables.Length; ++i)
		{
			definition = Variables[i];
			if (definition.Name == id)
			{
				storage = Storage[i];
				// If a name matches but its storage slot is null, this returns false while
				// definition still holds the matched entry.
				return storage != null;
			}
		}

		storage = null;
		definition = default;
		return false;
	}

	void ISerializationCallbackReceiver.OnBeforeSerialize()
	{
	}

	void ISerializationCallbackReceiver.OnAfterDeserialize()
	{
		m_storage = AiGraphStorageBuilder.Build(m_nodes, m_variables, m_parameters);
	}
}

public static class AiGraphAssetClassExtensions
{
	/// <summary>
	/// Assigns BoxedValue with no type check and returns true whenever the variable exists.
	/// </summary>
	public static bool TrySetVariable<T>(this AiGraphAsset graphAsset, string id, T value)
		where T : class
	{
		if (graphAsset.TryGetVariable(id, out var variableDefinition, out var storage))
		{
			storage.BoxedValue = value;
			return true;
		}

		return false;
	}
	
	public static bool TryGetVariable<T>(this AiGraphAsset graphAsset, string id, out AiStorageDefinition definition, out AiStorage storage)
		where T: class 
	{
		return graphAsset.TryGetVariable(id, out definition, out storage) && storage.Type.Is<T>();
	}
	
	public static bool TryGetVariable<T>(this AiGraphAsset graphAsset, string id, out T value)
		where T: class 
	{
		if (graphAsset.TryGetVariable(id, out var variableDefinition, out var storage))
		{
			// Returns true even when the cast yields null, for example when the stored value has
			// another type.
			value = storage.BoxedValue as T;
			return true;
		}
		
		value = null;
		return false;
	}

	public static T GetVariable<T>(this AiGraphAsset graphAsset, string id, T defaultValue = null)
		where T : class
	{
		if (graphAsset.TryGetVariable(id, out var definition, out var storage))
		{
			var value = storage.BoxedValue as T;
			// A null stored value and a wrong type both fall back to defaultValue.
			return value ?? defaultValue;
		}

		return defaultValue;
	}
}

public static class AiGraphAssetExtensions
{
	public static bool TrySetVariable<T>(this AiGraphAsset graphAsset, string id, T value)
		where T : struct
	{
		if (graphAsset.TryGetVariable(id, out var variableDefinition, out var storage))
		{
			// Needs the exact generic storage type, so asking for a float on an int variable
			// returns false and writes nothing.
			if (storage is AiStorage<T> s)
			{
				s.Value = value;
				return true;
			}
		}

		return false;
	}
	
	public static bool TryGetVariable<T>(this AiGraphAsset graphAsset, string id, out AiStorageDefinition definition, out AiStorage<T> storage)
		where T: struct 
	{
		if (graphAsset.TryGetVariable(id, out definition, out var s))
		{
			if (s is AiStorage<T> storageTyped)
			{
				storage = storageTyped;
				return true;
			}
		}

		storage = null;
		return false;
	}
	
	public static bool TryGetVariable<T>(this AiGraphAsset graphAsset, string id, out T value)
		where T: struct 
	{
		if (graphAsset.TryGetVariable(id, out var variableDefinition, out var storage))
		{
			if (storage is AiStorage<T> s)
			{
				value = s.Value;
				return true;
			}
		}
		
		value = default;
		return false;
	}

	public static T GetVariable<T>(this AiGraphAsset graphAsset, string id, T defaultValue = default)
		where T : struct
	{
		if (graphAsset.TryGetVariable(id, out var definition, out var storage))
		{
			if (storage is AiStorage<T> s)
				return s.Value;
		}

		return defaultValue;
	}
}
