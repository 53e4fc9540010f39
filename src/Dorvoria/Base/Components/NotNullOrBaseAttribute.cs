using System;

/// <summary>
/// Validation attribute which checks whether value is not null, or, in case of prefab, whether prefab is inherited (name ends with _base).
/// </summary>
public class NotNullOrBaseAttribute : NotNullAttribute
{
    public const string BaseSuffix = "_base";

    private const string m_errorText = "Field cannot be empty or it must be base prefab with '_base' suffix: ";

    public NotNullOrBaseAttribute()
    {
        ShowInInspector = true;
    }

    public override ValidationErrors Validate(ValidationAttributeContext context, object value)
    {
        if (!IsNull(value) || context.ValidatorContext.Context.name.EndsWith(BaseSuffix))
            return ValidationErrors.None;

        return m_errorText;
    }
}
