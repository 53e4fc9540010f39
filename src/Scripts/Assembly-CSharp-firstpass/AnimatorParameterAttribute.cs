using UnityEngine;

/// <summary>
/// Marks a string (or <see cref="AnimatorString"/>) field as the name of an animator parameter of the given type.
/// </summary>
public class AnimatorParameterAttribute : PropertyAttribute
{
    public readonly AnimatorControllerParameterType Type;

    public AnimatorParameterAttribute(AnimatorControllerParameterType type)
    {
        Type = type;
    }
}

/// <summary>
/// Marks a string (or <see cref="AnimatorString"/>) field as the name of an animator state; MatchLayer limits it to the layer of the state the behaviour is on.
/// </summary>
public class AnimatorStateAttribute : PropertyAttribute
{
    public bool MatchLayer;
}

/// <summary>
/// Marks a string field as the name of an animator layer.
/// </summary>
public class AnimatorLayerAttribute : PropertyAttribute
{
}
