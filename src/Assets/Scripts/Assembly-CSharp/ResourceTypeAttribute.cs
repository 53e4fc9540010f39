/*
 * Field attribute that adds a type check to the not-null validation. A ResourceDefinition value
 * fails only when its Resource is set and its type does not pass Is against ResourceType. Validate
 * runs the base checks first, then appends the type error followed by a colon and space.
 */
using System;
using UnityEngine;

// Determinte the type of prefab allowed to be referenced by prefab ids
[AttributeUsage(AttributeTargets.Field)]
public class ResourceTypeAttribute : NotNullAttribute
{
    public Type ResourceType;

    public ResourceTypeAttribute(Type resourceType) : this(resourceType, false)
    {
    }

    public ResourceTypeAttribute(Type type, bool allowNull) : base(allowNull)
    {
        ResourceType = type;
        ShowInInspector = true;
    }

    /// <summary>
    /// Values that are not ResourceDefinitions, and definitions without a resource, always pass.
    /// </summary>
    public bool IsValidType(object value, out string error)
    {
        if (value is ResourceDefinition resource && resource.Resource != null && !resource.Resource.GetType().Is(ResourceType))
        {
            error = "ResourceType member has unexpected type '" + resource.Resource.GetType().Name + "', expected type '" + ResourceType.Name + "'";
            return false;
        }

        error = null;
        return true;
    }

    public override ValidationErrors Validate(ValidationAttributeContext context, object value)
    {
        ValidationErrors errors = base.Validate(context, value);
        if (!IsValidType(value, out string error))
            errors += (ValidationErrors)(error + ": ");
        return errors;
    }
}
