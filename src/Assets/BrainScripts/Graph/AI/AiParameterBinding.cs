/*
 * Links storage to node fields. A binding names a node and a parameter id, and Bind caches that
 * field's byte offset. AiStorage<T> holds a value plus a slice of bindings, and each Value write
 * is pushed into every bound field. AiStorageDefinition describes one slot: its default value, its
 * flags, and its range in the shared bindings array.
 */
using System;
using UnityEngine;

[Serializable]
public struct AiParameterBinding
{
	[SerializeReference]
	public AiNode Node;
	public string ParameterId;
	public Type Type;
	private int m_runtimeFieldOffsetPlusOne;

	public void Bind(in AiNodeReflection.Parameter parameter)
	{
		Type = parameter.Type;
		// The offset is kept plus one, so the default 0 means unbound and SetValue does nothing.
		// An offset of 8 is stored as 9.
		m_runtimeFieldOffsetPlusOne = parameter.Type != null ? parameter.FieldOffset + 1 : 0;
	}

	public void SetValue<T>(T value)
	{
		if (m_runtimeFieldOffsetPlusOne > 0)
		{
			// Assigns through the reference returned for the node's field at the cached byte
			// offset.
			UnsafeUtils.GetClassField<T>(Node, m_runtimeFieldOffsetPlusOne - 1) = value;
		}
	}
}

public abstract class AiStorage
{
	private ArraySlice<AiParameterBinding> m_parameters = new ArraySlice<AiParameterBinding>(EmptyArray<AiParameterBinding>.Value, 0, 0);
	
	public abstract Type Type { get; }
	public abstract object BoxedValue { get; set; }
	public ArraySlice<AiParameterBinding> Parameters
	{
		get => m_parameters;
		set => m_parameters = value;
	}
}

[Serializable]
public struct AiStorageDefinition
{
	public string Name;
	public AiStorageFlags Flags;
	public Value DefaultValue;
	
	[ReadOnlyField]
	public int ParameterOffset;
	[ReadOnlyField]
	public int ParameterCount;

	public bool IsHidden => (Flags & AiStorageFlags.Hidden) != 0;
	public bool IsPersistent => (Flags & AiStorageFlags.Persistent) != 0;
	public bool IsNotNull => (Flags & AiStorageFlags.NotNull) != 0;
}

public class AiStorage<T> : AiStorage
{
	private T m_value;
	
	public T Value
	{
		get => m_value;
		set
		{
			m_value = value;
			UpdateParameters();
		}
	}

	public override Type Type => typeof(T);
	public override object BoxedValue
	{
		get => Value;
		// A value that is not a T, null included, becomes default(T), and that value is then
		// pushed to the parameters.
		set => Value = value is T t ? t : default;
	}

	void UpdateParameters()
	{
		var parameters = Parameters;
		for (int i = parameters.Count - 1; i >= 0; --i)
		{
			parameters[i].SetValue(m_value);
		}
	}
}
