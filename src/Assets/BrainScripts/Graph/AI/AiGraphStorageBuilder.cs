/*
 * Builds the runtime storage objects that let node variables and node parameters share values,
 * indexed by storage id. A first pass visits every non-null node and gives each reflected variable
 * either the shared storage for its id or a private one. A second pass creates storage for
 * definitions that no variable used but that still have parameters. Parameter bindings are
 * resolved and bound before storage is created, so later value writes can reach the bound fields.
 */
using System;
using UnityEngine;

public static class AiGraphStorageBuilder
{
	public static AiStorage[] Build(AiNode[] nodes, AiStorageDefinition[] variables, AiParameterBinding[] parameters)
	{
		// One slot per storage definition, indexed by the storage id that nodes hold; a slot stays
		// null until a node variable or a parameter needs it.
		var storage = new AiStorage[variables.Length];
		foreach (var node in nodes)
		{
			if (node == null)
				continue;
			var reflection = AiNodeReflection.Get(node.GetType());
			foreach (var variable in reflection.Variables)
			{
				var storageId = variable.Accessor.GetStorageId(node);
				// Ids outside the array fall to the else branch and get a private storage that
				// nothing else shares; this includes -1, which is a variable with no storage.
				if (storageId >= 0 && storageId < storage.Length)
				{
					var variableDefinition = variables[storageId];
					ref var s = ref storage[storageId];
					// The first variable that claims a slot fixes its type. Parameters are bound
					// before BoxedValue is set, so an AiStorage<T> setter can push the default
					// value into fields that are already bound.
					if (s == null)
					{
						for (int i = 0; i < variableDefinition.ParameterCount; ++i)
							BindParameter(ref parameters[variableDefinition.ParameterOffset + i], variable.Type);

						s = variable.Accessor.CreateStorage();
						s.Parameters = new ArraySlice<AiParameterBinding>(parameters, variableDefinition.ParameterOffset,
							variableDefinition.ParameterCount);
						s.BoxedValue = variableDefinition.DefaultValue.Object;
							
						variable.Accessor.SetStorage(node, s);
					}
					else if (s.Type != variable.Type)
					{
						Debug.LogError($"Incompatible storage type {s.Type.Name} for variable {node.GetType().Name}.{variable.Name} with type {variable.Type.Name}");
						variable.Accessor.SetStorageId(node, -1);
						variable.Accessor.SetStorage(node, variable.Accessor.CreateStorage());
					}
					else
					{
						variable.Accessor.SetStorage(node, s);
					}
				}
				else
				{
					variable.Accessor.SetStorage(node, variable.Accessor.CreateStorage());
				}
			}
		}

		// Covers slots that no node variable claimed but whose definition has parameters; they get
		// storage of the narrowest parameter type.
		for (int i = 0; i < variables.Length; ++i)
		{
			ref var definition = ref variables[i];
			ref var s = ref storage[i];
			if (s == null)
			{
				AiNodeReflection.Parameter firstUsedParameter = default;
				for (int j = 0; j < definition.ParameterCount; ++j)
					BindParameter(ref parameters[definition.ParameterOffset + j], ref firstUsedParameter);

				// If no parameter resolved, this slot stays null in the returned array.
				if (firstUsedParameter.Type != null)
				{
					s = firstUsedParameter.StorageFactory();
					s.Parameters = new ArraySlice<AiParameterBinding>(parameters, definition.ParameterOffset,
						definition.ParameterCount);
					s.BoxedValue = definition.DefaultValue.Object;
				}
			}
		}

		return storage;
	}
	
	public static bool TryResolveParameter(in AiParameterBinding binding, out AiNodeReflection.Parameter parameter)
	{
		if (binding.Node == null)
		{
			Debug.LogError("Parameter binding error, " + binding.ParameterId + ", node is null");
			parameter = default;
			return false;
		}

		var reflection = AiNodeReflection.Get(binding.Node.GetType());
		if (!reflection.TryGetParameter(binding.ParameterId, out parameter))
		{
			Debug.LogError("Parameter binding error, unknown parameter " + binding.Node.GetType().Name + "." + binding.ParameterId);
			return false;
		}

		return true;
	}

	static bool BindParameter(ref AiParameterBinding binding, Type storageType)
	{
		if (TryResolveParameter(binding, out var parameter))
		{
			if (!parameter.Type.IsAssignableFrom(storageType))
			{
				Debug.LogError("Parameter binding error, incompatible types, " + binding.Node.GetType().Name + "." +
				               binding.ParameterId + " has type " + parameter.Type.Name + " and cannot be bound to " +
				               storageType.Name);
				return false;
			}

			binding.Bind(parameter);
		}

		return true;
	}
	
	/// <summary>
	/// Keeps the most derived type seen. With parameters typed object and then string,
	/// existingParameter becomes string. Unrelated types log an error, and that binding is not
	/// bound.
	/// </summary>
	static bool BindParameter(ref AiParameterBinding binding, ref AiNodeReflection.Parameter existingParameter)
	{
		if (TryResolveParameter(binding, out var parameter))
		{
			if (existingParameter.Type == null)
			{
				existingParameter = parameter;
			}
			else if (!parameter.Type.IsAssignableFrom(existingParameter.Type))
			{
				if (existingParameter.Type.IsAssignableFrom(parameter.Type))
				{
					existingParameter = parameter;
				}
				else
				{
					Debug.LogError("Parameter binding error, incompatible types, " + binding.Node.GetType().Name + "." +
					               binding.ParameterId + " has type " + parameter.Type.Name + " and cannot be bound to " +
					               existingParameter.Type.Name);
					return false;
				}
			}

			binding.Bind(parameter);
		}

		return true;
	}
}
