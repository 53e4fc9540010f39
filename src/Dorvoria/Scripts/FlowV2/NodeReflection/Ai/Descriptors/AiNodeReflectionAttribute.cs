/*
 * Builds a node type's reflection descriptor by scanning its fields and sorting each one into
 * output ports, variables or parameters. AiNodeReflection.Get calls CreateDescriptor when a node
 * type carries this attribute, and CreateDefaultDescriptor otherwise; subclasses can override
 * CreateDescriptor to supply their own. The scan fills three static scratch lists shared by all
 * calls, then copies them into arrays owned by the new descriptor.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.Serialization;
using Unity.Collections.LowLevel.Unsafe;

[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
public class AiNodeReflectionAttribute : Attribute
{
    /// <summary>
    /// Shared scratch buffers; their contents are copied out with ToArray before the using scopes
    /// end, so no descriptor keeps a reference to them.
    /// </summary>
    protected static List<AiNodeReflection.Port> m_tmpPorts = new List<AiNodeReflection.Port>(32);
    protected static List<AiNodeReflection.Variable> m_tmpVars = new List<AiNodeReflection.Variable>(32);
    protected static List<AiNodeReflection.Parameter> m_tmpParams = new List<AiNodeReflection.Parameter>(32);

    public virtual AiNodeReflection CreateDescriptor(Type nodeType)
    {
        return CreateDefaultDescriptor(nodeType);
    }

    public static AiNodeReflection CreateDefaultDescriptor(Type nodeType)
    {
        // Types that are not nodes get the shared Empty descriptor, which has no name and no
        // members.
        if (!nodeType.Is<AiNode>())
        {
            return AiNodeReflection.Empty;
        }

        var nodeDescriptor = nodeType.GetCustomAttribute<NodeDescriptionAttribute>(true);

        using (m_tmpPorts.Temporary())
        using (m_tmpVars.Temporary())
        using (m_tmpParams.Temporary())
        {
            LoadFields(nodeType, m_tmpPorts, m_tmpVars, m_tmpParams);

            // Empty results share one empty array instead of allocating a new one for each node
            // type.
            var ports = m_tmpPorts.Count > 0 ? m_tmpPorts.ToArray() : EmptyArray<AiNodeReflection.Port>.Value;
            var vars = m_tmpVars.Count > 0 ? m_tmpVars.ToArray() : EmptyArray<AiNodeReflection.Variable>.Value;
            var parameters = m_tmpParams.Count > 0 ? m_tmpParams.ToArray() : EmptyArray<AiNodeReflection.Parameter>.Value;

            // The display name falls back to the type name when there is no
            // NodeDescriptionAttribute or when it has no name.
            return new AiNodeReflection(nodeDescriptor?.Name ?? nodeType.Name, nodeDescriptor?.Description, ports, vars, parameters);
        }
    }

    /// <summary>
    /// Collects port and parameter specifications from all fields and properties inside the specified type
    /// </summary>
    public static void LoadFields(Type nodeType,
        List<AiNodeReflection.Port> portsResult, List<AiNodeReflection.Variable> varsResult, List<AiNodeReflection.Parameter> paramsResult)
    {
        // Walks from the given type up the base-type chain and stops before AiNode, so AiNode's
        // own fields are never scanned.
        while (nodeType != typeof(AiNode))
        {
            foreach (var field in nodeType.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
            {
                // Order matters: a field is tested as a port, then as a variable, then as a
                // parameter, and lands in at most one list. Fields that match none of these are
                // skipped.
                if (TryGetPort(field, out var isArray))
                {
                    // A port array counts as dynamic, meaning resizable in the editor, only when
                    // its field is not readonly.
                    portsResult.Add(new AiNodeReflection.Port
                    {
                        Id = field.Name,
                        Name = field.Name.NicifyName(),
                        Description = field.GetCustomAttribute<TooltipAttribute>(true)?.tooltip ?? string.Empty,
                        IsArray = isArray,
                        IsDynamicArray = isArray && !field.IsInitOnly,
                        Type = field.FieldType,
                        Accessor = isArray ? new BrainPortAccessorArray(field, true) : new BrainPortAccessorField(field)
                    });
                    continue;
                }
                if (BrainVariableAccessor.TryCreate(field, out var accessor))
                {
                    varsResult.Add(new AiNodeReflection.Variable
                    {
                        Id = field.Name,
                        Name = field.Name.NicifyName(),
                        Description = field.GetCustomAttribute<TooltipAttribute>()?.tooltip,
                        Accessor = accessor,
                    });
                    continue;
                }
                var paramAttribute = field.GetCustomAttribute<ParameterAttribute>();
                if (paramAttribute != null)
                {
                    // FormerlySerializedAs names become FormerIds, which
                    // AiNodeReflection.TryGetParameter also matches, so a lookup by an old
                    // serialized name still finds this parameter.
                    var formerlyNamed = Attribute.GetCustomAttributes(field, typeof(FormerlySerializedAsAttribute), true) ?? EmptyArray<Attribute>.Value;
                    var formerIds = formerlyNamed.Length > 0 ? new string[formerlyNamed.Length] : EmptyArray<string>.Value;

                    for (int i = 0; i < formerlyNamed.Length; i++)
                    {
                        formerIds[i] = ((FormerlySerializedAsAttribute)formerlyNamed[i]).oldName;
                    }

                    paramsResult.Add(new AiNodeReflection.Parameter
                    {
                        Id = paramAttribute.Id ?? field.Name,
                        FormerIds = formerIds,
                        Name = paramAttribute.Name ?? field.Name.NicifyName(),
                        Description = field.GetCustomAttribute<TooltipAttribute>()?.tooltip,
                        Type = field.FieldType,
                        Field = field,
                        FieldOffset = UnsafeUtility.GetFieldOffset(field)
                    });
                    continue;
                }
            }

            nodeType = nodeType.BaseType;
        }
    }

    protected static bool TryGetPort(System.Reflection.FieldInfo field, out bool isArray)
    {
        // A readonly single-node field fails both branches and is rejected without a warning. A
        // node field or node array without [SerializeReference] logs a warning and is not treated
        // as a port, so it goes on to the variable and parameter checks.
        if (field.FieldType.Is<AiNode>() && !field.IsInitOnly)
        {
            if (field.GetCustomAttribute<SerializeReference>(true) != null)
            {
                isArray = false;
                return true;
            }

            Debug.LogWarning("Found BrainNode field, which is missing [SerializeReference] attribute " + field.DeclaringType.Name + "." + field.Name);

        }
        else if (field.FieldType.IsArray && field.FieldType.GetElementType().Is<AiNode>())
        {
            if (field.GetCustomAttribute<SerializeReference>(true) != null)
            {
                isArray = true;
                return true;
            }

            Debug.LogWarning("Found BrainNode[] field, which is missing [SerializeReference] attribute " + field.DeclaringType.Name + "." + field.Name);
        }

        isArray = false;
        return false;
    }
}
