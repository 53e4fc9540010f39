/*
 * A component that runs its own clone of an AiGraphAsset. The clone is made on first access, and
 * OnEnable forces that. Its serialized Parameter values are then written over the clone's
 * variables. RootNode gives the base class the clone's root, so runtime writes through Instance
 * land on the clone and not on m_brain. Save and LateLoad copy persistent variables to and from a
 * DataBrain, keyed by variable name. Editor buttons rebuild the parameter list from the asset's
 * defaults or fill Component parameters from the same GameObject. Validators report required
 * parameters that are null and parameters that match no variable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BrainComponent : AiBrain, IPersistentBehaviourLateLoad<DataBrain>
{
	public const string BrainPropertyName = nameof(m_brain);
	public const string ParametersPropertyName = nameof(m_parameters);

	[NotNull]
	[SerializeField] 
	private AiGraphAsset m_brain = default;
	[SerializeField] 
	private Parameter[] m_parameters = EmptyArray<Parameter>.Value;

	private AiGraphAsset m_instance;
	
	public Parameter[] Parameters
	{
		get => m_parameters;
		set => m_parameters = value;
	}
	public AiGraphAsset BrainAsset => m_brain;
	public AiGraphAsset Instance => GetInstance();

	protected override AiNode RootNode => Instance.Root;

	[Display("Instance", 50)]
	public AiGraphAsset CurrentInstance => m_instance;

	private void OnEnable()
	{
		GetInstance();
	}

	private AiGraphAsset GetInstance()
	{
		// Makes the clone only once per component; Reinstantiate is the only other place that
		// replaces it.
		if (m_instance == null)
		{
			m_instance = Instantiate(m_brain);
			// Must come after Instantiate, because PushParameters writes into m_instance and has
			// no null check.
			PushParameters();
		}

		return m_instance;
	}


	public void PushParameters()
	{
		foreach (var parameter in m_parameters)
		{
			// A missing id is logged and skipped, and the remaining parameters are still pushed.
			if (!m_instance.TryGetVariable(parameter.Id, out var definition, out var storage))
			{
				Debug.LogError("Parameter " + parameter.Id + " not found");
				continue;
			}
			// Overwrites the stored value with no type check against the variable's storage type.
			storage.BoxedValue = parameter.Value.Object;
		}
	}
	
	#region Actions

	[Button]
	private void Reinstantiate()
	{
		m_instance = Instantiate(m_brain);
		PushParameters();
		// Stops the running thread, which still refers to nodes from the discarded clone.
		m_mainThread.Stop();
	}
	
	[Button]
	private void ResetParameters()
	{
		EditorUtils.RecordCompleteUndo(this, "Reset parameters");
		if (m_brain != null)
		{
			// Replaces the whole array with one entry per asset variable, in asset order and
			// including hidden variables, so hand-set values are lost.
			m_parameters = new Parameter[m_brain.Variables.Count];
			for (int i = 0; i < m_brain.Variables.Count; i++)
			{
				var storageDefinition = m_brain.Variables[i];
				m_parameters[i] = new Parameter
				{
					Id = storageDefinition.Name,
					Value = storageDefinition.DefaultValue
				};
			}
		}
		else
		{
			m_parameters = EmptyArray<Parameter>.Value;	
		}
		
		EditorUtils.SetDirty(this);
	}
	
	[Button]
	private void Autofill()
	{
		if (m_brain != null)
		{
			EditorUtils.RecordCompleteUndo(this, "Autofill");
			for (int i = 0; i < m_parameters.Length; i++)
			{
				ref var parameter = ref m_parameters[i];
				// Only parameters whose variable storage type is a Component are filled. If the
				// GameObject lacks that component, the value is left as it was.
				if (m_brain.TryGetVariable(parameter.Id, out var definition, out var type) && type.Type.Is<Component>())
				{
					if (gameObject.TryGetComponent(type.Type, out var component))
					{
						parameter.Value.Object = component;
					}
				}
			}
			EditorUtils.SetDirty(this);
		}
	}

	#endregion // Actions

	#region Loading
	
	void IPersistentBehaviourBase<DataBrain>.Save(DataBrain data)
	{
		for (int i = 0; i < m_instance.Variables.Count; i++)
		{
			var storage = m_instance.Variables[i];
			if (!storage.IsPersistent)
				continue;

			// Uses index i for both Variables and Storage, so it relies on the two arrays being
			// parallel.
			data.Variables.Add(storage.Name, new DynamicValue(m_instance.Storage[i].BoxedValue));
		}
	}

	void IPersistentBehaviourLateLoad<DataBrain>.LateLoad(DataBrain data)
	{
		for (int i = 0; i < m_instance.Variables.Count; i++)
		{
			var storage = m_instance.Variables[i];
			if (!storage.IsPersistent)
				continue;

			// Names missing from the saved data keep their current value, such as a pushed
			// parameter or a default.
			if (data.Variables.TryGetValue(storage.Name, out DynamicValue value))
			{
				m_instance.Storage[i].BoxedValue = value.Load();
			}
		}
	}

	#endregion // Loading
	
	#region Validation
	
	[Validate(ShowInInspector = false)]
	protected ValidationErrors ValidateParameters()
	{
		var result = ValidationErrors.None;
		if (m_brain == null)
			return result;
		for (int i = 0; i < m_brain.Variables.Count; i++)
		{
			var variable = m_brain.Variables[i];
			// Only visible variables marked IsNotNull are checked, and only if their storage is a
			// UnityEngine.Object or a string; other types are skipped.
			if (variable.IsHidden || !variable.IsNotNull)
				continue;
			var storage = m_brain.Storage[i];
			if (storage.Type.Is<UnityEngine.Object>())
			{
				ValidateParameter<UnityEngine.Object>(variable, ref result);
			}
			else if (storage.Type.Is<string>())
			{
				ValidateParameter<string>(variable, ref result);
			}
		}
		return result;
	}

	[Validate]
	protected ValidationErrors ValidateUnusedParameters()
	{
		if (m_brain == null ||
		    !ValidationAttributeContext.Current.ValidatorContext.IsInspectorValidation)
			return ValidationErrors.None;

		// When ids repeat, the dictionary keeps the last index, so only that copy can be removed.
		var unusedParameters = new Dictionary<string, int>(Parameters.Length);
		for (int i = 0; i < m_parameters.Length; i++)
			unusedParameters[m_parameters[i].Id] = i;

		foreach (var variable in m_brain.Variables)
			unusedParameters.Remove(variable.Name);

		if (unusedParameters.Count > 0)
		{
			if (ValidationAttributeContext.Current.ApplyFix)
			{
				// Removes in descending index order so that earlier removals do not shift later
				// indices; for unused indices 1 and 3, it removes 3 first and then 1.
				foreach (var i in unusedParameters.Values.OrderByDescending(s => s))
				{
					ArrayHelper.RemoveAt(ref m_parameters, i);
				}
			}
			else
			{
				return ValidationErrors.Create("Unused parameters: "+unusedParameters.Keys.JoinString(", "), true);
			}
		}

		return ValidationErrors.None;
	}

	void ValidateParameter<T>(AiStorageDefinition variable, ref ValidationErrors result) where T : class
	{
		var hasValue = false;
		foreach (var boundParameter in Parameters)
		{
			if (boundParameter.Id == variable.Name)
			{
				hasValue = true;
				// Equals(null) also catches destroyed Unity objects that are not truly null. Each
				// matching binding is checked, so duplicate bindings can add duplicate errors.
				if (boundParameter.Value.Object is not T objectValue ||
				    objectValue.Equals(null))
				{
					result += "Brain parameter '" + variable.Name + "' is null";
				}
			}
		}

		// The asset default is only consulted when no binding exists for the variable.
		var storedValue = variable.DefaultValue.Object as T;
		if (!hasValue && (storedValue == null || storedValue.Equals(null)))
		{
			result += "Brain parameter '" + variable.Name + "' is not defined and default " +
			          "value is null";
		}
	}
	
	#endregion // Validation

	[Serializable]
	public struct Parameter
	{
		public string Id;
		public Value Value;
	}
}
