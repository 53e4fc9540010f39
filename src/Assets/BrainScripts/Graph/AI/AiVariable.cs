/*
 * Describes where a variable struct keeps its storage reference and its storage id, as byte
 * offsets from the start of the struct, together with a factory for storage of the value type.
 * Create(Type) instantiates an IAiVariable type and asks it for its descriptor; if the type is not
 * one, it returns a default descriptor.
 */
using System;
using System.Runtime.CompilerServices;
using JetBrains.Annotations;
using Unity.Collections.LowLevel.Unsafe;
using UnityEngine;

public struct AiVariableDescriptor
{
	public readonly Func<AiStorage> StorageFactory;
	public readonly Type VariableType;
	public readonly int StorageOffset;
	public readonly int StorageIdOffset;
	
	public AiVariableDescriptor(Func<AiStorage> storageFactory, Type variableType, int storageOffset, int storageIdOffset)
	{
		VariableType = variableType;
		StorageFactory = storageFactory;
		StorageOffset = storageOffset;
		StorageIdOffset = storageIdOffset;
	}

	public static unsafe AiVariableDescriptor Create<TVariable, TValue>(ref TVariable variableOnStack, ref AiStorage<TValue> variableOnStackStorage, ref int variableOnStackStorageId)
		where TVariable : struct
	{
		// Offsets are measured on a default instance: each field's address minus the struct's
		// start address gives a byte offset that holds for any instance of the same struct.
		var sourceAddress = (byte*) UnsafeUtility.AddressOf(ref variableOnStack);
		var offset = ((nint) UnsafeUtility.AddressOf(ref UnsafeUtility.As<AiStorage<TValue>, IntPtr>(ref variableOnStackStorage)) - (nint) sourceAddress);
		var offsetId = ((nint) UnsafeUtility.AddressOf(ref variableOnStackStorageId) - (nint) sourceAddress);
		return new AiVariableDescriptor(() => new AiStorage<TValue>(), typeof(TValue), (int)offset, (int)offsetId);
	}

	[CanBeNull]
	public static AiVariableDescriptor Create(Type iAiVariableType)
	{
		if (Activator.CreateInstance(iAiVariableType) is IAiVariable v)
			return v.CreateDescriptor();
		
		return default;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static void WriteStorageId(ref int storageId, int value)
	{
		// Stored as id plus one, so a zero field reads back as -1, meaning no storage; id 3 is
		// stored as 4.
		storageId = value + 1;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static int ReadStorageId(ref int storageId)
	{
		return storageId - 1;
	}
}
