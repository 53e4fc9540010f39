// The game's NotNull is used as [NotNull] by most scripts and as [Attributes.NotNull] by some: one class under both names.
global using NotNullAttribute = Attributes.NotNullAttribute;
using System;
using UnityEngine;

/// <summary>When a validation is shown in the inspector.</summary>
public enum ValidationInspectorMode
{
    Always,
    Edit,
    Run,
    DuringEditMode = Edit,
    PlayMode = Run,
}

/// <summary>Result of a validation: the error messages and whether a fix can be applied.</summary>
public readonly struct ValidationErrors
{
    public static readonly ValidationErrors None = default;
    /// <summary>Error described by the message of the validating attribute, with a fix available.</summary>
    public static readonly ValidationErrors DefaultErrorWithFix = new ValidationErrors(true, null, true);

    public readonly bool HasErrors;
    public readonly string Message;
    public readonly bool CanFix;

    private ValidationErrors(bool hasErrors, string message, bool canFix)
    {
        HasErrors = hasErrors;
        Message = message;
        CanFix = canFix;
    }

    public static ValidationErrors Create(string message, bool canFix = false) => new ValidationErrors(true, message, canFix);

    public static ValidationErrors operator +(ValidationErrors a, ValidationErrors b)
    {
        if (!b.HasErrors) return a;
        if (!a.HasErrors) return b;
        string message = string.IsNullOrEmpty(a.Message) ? b.Message : string.IsNullOrEmpty(b.Message) ? a.Message : a.Message + "\n" + b.Message;
        return new ValidationErrors(true, message, a.CanFix || b.CanFix);
    }

    public static implicit operator ValidationErrors(string message) => message == null ? None : Create(message);
}

/// <summary>The object being validated and how.</summary>
public struct ValidatorContext
{
    public UnityEngine.Object Context;
    public bool IsInspectorValidation;
}

/// <summary>Context of the validation in progress, read by validation methods and attributes.</summary>
public class ValidationAttributeContext
{
    private static ValidationAttributeContext m_current = new ValidationAttributeContext();

    public static ValidationAttributeContext Current
    {
        get => m_current;
        set => m_current = value ?? new ValidationAttributeContext();
    }

    public ValidatorContext ValidatorContext;
    /// <summary>The validation should fix what it can instead of reporting it.</summary>
    public bool ApplyFix;
}

/// <summary>Validation of a member returning a bool (false is an error) or ValidationErrors; derived attributes check a field.</summary>
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Method | AttributeTargets.Field, AllowMultiple = true)]
public class ValidateAttribute : Attribute
{
    public readonly string Message;
    public ValidationInspectorMode Mode;
    public bool ShowInInspector = true;

    public static bool ApplyFix => ValidationAttributeContext.Current.ApplyFix;

    public ValidateAttribute() { }
    public ValidateAttribute(string message) => Message = message;

    public virtual ValidationErrors Validate(ValidationAttributeContext context, object value)
    {
        if (value is bool valid)
            return valid ? ValidationErrors.None : ValidationErrors.Create(Message);
        if (value is ValidationErrors errors && errors.HasErrors && string.IsNullOrEmpty(errors.Message))
            return ValidationErrors.Create(Message, errors.CanFix);
        return value is ValidationErrors result ? result : ValidationErrors.None;
    }

    protected static bool IsNull(object value) => value.IsNull();
}

/// <summary>The component requires components of these types on its game object.</summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public class ValidateComponentAttribute : Attribute
{
    public readonly Type[] Types;
    public bool ShowFix = true;

    public ValidateComponentAttribute(params Type[] types) => Types = types;
}

/// <summary>Validates the components referenced by the field as well.</summary>
[AttributeUsage(AttributeTargets.Field)]
public class ValidateComponentsAttribute : Attribute { }

/// <summary>Validates the child components referenced by the field (array) as well.</summary>
[AttributeUsage(AttributeTargets.Field)]
public class ValidateChildComponentsAttribute : Attribute { }

namespace Attributes
{
    /// <summary>Field which must reference an object (unless nullable); on parameters and results it only documents the contract.</summary>
    [AttributeUsage(AttributeTargets.All)]
    public class NotNullAttribute : ValidateAttribute
    {
        public readonly bool Nullable;

        public NotNullAttribute() : base("Field cannot be empty") { }
        public NotNullAttribute(bool nullable) : this() => Nullable = nullable;

        public override ValidationErrors Validate(ValidationAttributeContext context, object value)
        {
            return !Nullable && IsNull(value) ? ValidationErrors.Create(Message) : ValidationErrors.None;
        }
    }
}
