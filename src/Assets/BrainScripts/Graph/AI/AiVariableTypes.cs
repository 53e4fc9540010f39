/*
 * A serializable variable that keeps only its storage id. Value reads and writes go through the
 * storage assigned at build time, so variables sharing an id share one value.
 */
using System;
using UnityEngine;

[Serializable]
public struct AiVariable<T> : IAiVariable
{
	private AiStorage<T> m_storage;
	[SerializeField]
	private int m_storageId;

	public T Value
	{
		get => m_storage.Value;
		set => m_storage.Value = value;
	}

	Type IAiVariable.Type => typeof(T);

	AiStorage IAiVariable.Storage
	{
		get => m_storage;
		// A storage of another type sets the reference to null.
		set => m_storage = value as AiStorage<T>;
	}
	
	int IAiVariable.StorageId
	{
		get => AiVariableDescriptor.ReadStorageId(ref m_storageId);
		set => AiVariableDescriptor.WriteStorageId(ref m_storageId, value);
	}

	AiVariableDescriptor IAiVariable.CreateDescriptor()
	{
		AiVariable<T> v = default;
		return AiVariableDescriptor.Create(ref v, ref v.m_storage, ref v.m_storageId);
	}
}
