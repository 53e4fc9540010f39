using System;
using System.Collections.Generic;
using System.Reflection;
using Unity.Collections.LowLevel.Unsafe;

public class AiNodeReflection
{
    /// <summary>
    /// Output specification
    /// </summary>
    public struct Port
    {
        /// <summary>
        /// Name of output (e.g. "Out")
        /// </summary>
        public string Id;

        /// <summary>
        /// Human readable name of output (e.g. "On Finished")
        /// </summary>
        public string Name;

        /// <summary>
        /// Human readable description of output displayed in tooltip
        /// </summary>
        public string Description;

        /// <summary>
        /// Indicates if the output field or property is an array
        /// </summary>
        public bool IsArray;

        /// <summary>
        /// Indicates if length of output array can be resized in the editor
        /// </summary>
        public bool IsDynamicArray;

        /// <summary>
        /// Indicates output data type (Field type or Array element type for output arrays)
        /// </summary>
        public Type Type;

        /// <summary>
        /// Accessor via which the target node can be read or set
        /// </summary>
        public BrainPortAccessor Accessor;
    }

    /// <summary>
    /// Variable specification
    /// </summary>
    public struct Variable
    {
        /// <summary>
        /// Name of variable
        /// </summary>
        public string Id;

        /// <summary>
        /// Human readable name of variable
        /// </summary>
        public string Name;

        /// <summary>
        /// Human readable description of variable displayed in tooltip
        /// </summary>
        public string Description;

        /// <summary>
        /// Accessor via which the variable can be read or set
        /// </summary>
        public BrainVariableAccessor Accessor;

        /// <summary>
        /// Indicates variable data type 
        /// </summary>
        public Type Type => Accessor.VariableType;
    }

    /// <summary>
    /// Parameter
    /// </summary>
    public struct Parameter
    {
        /// <summary>
        /// Name of parameter (e.g. "Speed")
        /// </summary>
        public string Id;

        /// <summary>
        /// Formerly serialized ids
        /// </summary>
        public string[] FormerIds;

        /// <summary>
        /// Human readable name of parameter
        /// </summary>
        public string Name;

        /// <summary>
        /// Human readable description of parameter
        /// </summary>
        public string Description;

        /// <summary>
        /// Data type of parameter
        /// </summary>
        public Type Type;

        /// <summary>
        /// Parameter field
        /// </summary>
        public System.Reflection.FieldInfo Field;

        /// <summary>
        /// Offset of parameter field
        /// </summary>
        public int FieldOffset;

        private Func<AiStorage> m_storageFactory;
        public Func<AiStorage> StorageFactory
        {
            get { return m_storageFactory ?? (m_storageFactory = GetStorageConstructor(Type)); }
        }
    }

    public readonly string Name;
    public readonly string Description;

    public readonly ArrayReader<Port> OutputPorts = ArrayReader<Port>.Empty;
    public readonly ArrayReader<Variable> Variables = ArrayReader<Variable>.Empty;
    public readonly ArrayReader<Parameter> Parameters = ArrayReader<Parameter>.Empty;

    /// <summary>
    /// Empty descriptor constant
    /// </summary>
    public static readonly AiNodeReflection Empty = new AiNodeReflection(null, null, ArrayReader<Port>.Empty, ArrayReader<Variable>.Empty, ArrayReader<Parameter>.Empty);

    /// <summary>
    /// Descriptor constructor
    /// </summary>
    /// <param name="name">Name of node</param>
    /// <param name="description">Human readable node description displayed in node's tooltip</param>
    /// <param name="outputs">Output specifications</param>
    /// <param name="variables">Variable specification</param>
    /// <param name="parameters">Parameter specifications</param>
    public AiNodeReflection(string name, string description, ArrayReader<Port> outputs,
        ArrayReader<Variable> variables, ArrayReader<Parameter> parameters)
    {
        Name = name;
        Description = description;
        OutputPorts = outputs;
        Variables = variables;
        Parameters = parameters;
    }

    public bool TryGetParameter(string parameterId, out Parameter parameter)
    {
        for (int i = 0; i < Parameters.Count; i++)
        {
            var param = Parameters[i];
            if (param.Id == parameterId || param.FormerIds.Contains(parameterId))
            {
                parameter = param;
                return true;
            }
        }

        parameter = default(Parameter);
        return false;
    }

    private static Dictionary<Type, AiNodeReflection> m_descriptors = new Dictionary<Type, AiNodeReflection>(16);

    private static Dictionary<Type, Func<AiStorage>> m_storageConstructors = new Dictionary<Type, Func<AiStorage>>(16);

    /// <summary>
    /// Gets descriptor for specified brain node type. 
    /// </summary>
    /// <param name="nodeType">Type of node, expected derived from BrainNode</param>
    /// <returns>BrainNode descriptor</returns>
    /// <remarks>Descriptors are cached</remarks>
    public static AiNodeReflection Get(Type nodeType)
    {
        if (m_descriptors.TryGetValue(nodeType, out var descriptor))
        {
            return descriptor;
        }

        {
            var factory = nodeType.GetCustomAttribute<AiNodeReflectionAttribute>(true);
            descriptor = factory != null ? factory.CreateDescriptor(nodeType) : AiNodeReflectionAttribute.CreateDefaultDescriptor(nodeType);
        }

        m_descriptors[nodeType] = descriptor;

        return descriptor;
    }

    public static Func<AiStorage> GetStorageConstructor(Type storageType)
    {
        if (m_storageConstructors.TryGetValue(storageType, out var constructor))
        {
            return constructor;
        }

        constructor = ((Helper)Activator.CreateInstance(typeof(Helper<>).MakeGenericType(storageType))).CreateInstance;
        m_storageConstructors[storageType] = constructor;

        return constructor;
    }

    private abstract class Helper
    {
        public abstract AiStorage CreateInstance();
    }

    private class Helper<T> : Helper
    {
        public override AiStorage CreateInstance()
        {
            return new AiStorage<T>();
        }
    }
}
