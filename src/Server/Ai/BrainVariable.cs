using System.Collections.Generic;
using System.Reflection;

/// <summary>
/// Ties one AI node to its reflected variable description, so the storage id and storage can be
/// read and written through the description's accessor.
/// </summary>
public readonly struct BrainVariable
{
	public readonly AiNode Node;
	public readonly AiNodeReflection.Variable Description;

	public string Id => Description.Id;
	public string Name => Description.Name;
	public System.Type Type => Description.Type;
	/// <summary>
	/// The id lives inside the node itself, at the field's offset plus the descriptor's storage id
	/// offset; the accessor reads and writes it in place.
	/// </summary>
	public int StorageId
	{
		get
		{
			var accessor = Description.Accessor;
			return accessor.GetStorageId(Node);
		}
		set
		{
			var accessor = Description.Accessor;
			accessor.SetStorageId(Node, value);
		}
	}

	public BrainVariable(AiNode node, AiNodeReflection.Variable description)
	{
		Node = node;
		Description = description;
	}

	/// <summary>
	/// A null storage always passes the accessor's type check, so clearing cannot throw; the
	/// storage id is then set to 0.
	/// </summary>
	public void Reset()
	{
		var accessor = Description.Accessor;
		accessor.SetStorage(Node, null);

		accessor = Description.Accessor;
		accessor.SetStorageId(Node, 0);
	}

	public void SetStorageId(int storageId)
	{
		var accessor = Description.Accessor;
		accessor.SetStorageId(Node, storageId);
	}
}

public struct BrainVariableAccessor
{
	public readonly FieldInfo Field;
	public readonly int FieldOffset;
	public readonly AiVariableDescriptor Descriptor;

	public System.Type VariableType => Descriptor.VariableType;

	/// <summary>
	/// One descriptor per variable field type, shared by all accessors and built lazily on first
	/// use.
	/// </summary>
	private static Dictionary<System.Type, AiVariableDescriptor> m_variableDescriptors = new Dictionary<System.Type, AiVariableDescriptor>(32);

	private BrainVariableAccessor(FieldInfo field, AiVariableDescriptor descriptor)
	{
		Field = field;
		// Byte offset of the field within the node object, later added to the descriptor's inner
		// offsets.
		FieldOffset = Unity.Collections.LowLevel.Unsafe.UnsafeUtility.GetFieldOffset(field);
		Descriptor = descriptor;
	}

	public static bool TryCreate(FieldInfo field, out BrainVariableAccessor accessor)
	{
		// A descriptor stays cached even when it has no storage factory, so later fields of that
		// type fail without rebuilding it.
		if (field.FieldType.Is<IAiVariable>())
		{
			if (!m_variableDescriptors.TryGetValue(field.FieldType, out var descriptor))
			{
				descriptor = AiVariableDescriptor.Create(field.FieldType);
				m_variableDescriptors.Add(field.FieldType, descriptor);
			}

			if (descriptor.StorageFactory != null)
			{
				accessor = new BrainVariableAccessor(field, descriptor);
				return true;
			}
		}

		accessor = default;
		return false;
	}

	public AiStorage CreateStorage() => Descriptor.StorageFactory();
	public int GetStorageId(AiNode node) => AiVariableDescriptor.ReadStorageId(ref node.GetClassField<int>(FieldOffset + Descriptor.StorageIdOffset));

	public void SetStorageId(AiNode node, int storageId)
	{
		AiVariableDescriptor.WriteStorageId(ref node.GetClassField<int>(FieldOffset + Descriptor.StorageIdOffset), storageId);
	}

	public void SetStorage(AiNode node, AiStorage storage)
	{
		// Only an exact type match is accepted; a mismatch throws and leaves the field unchanged.
		if (storage == null || storage.Type == VariableType)
			node.GetClassField<AiStorage>(FieldOffset + Descriptor.StorageOffset) = storage;
		else
			throw new System.InvalidOperationException($"Invalid storage type {storage.Type} for variable {Field.Name} of type {VariableType}");
	}
}
