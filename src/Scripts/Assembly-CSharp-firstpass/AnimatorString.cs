using System;
using UnityEngine;

/// <summary>
/// Name of an animator parameter or state with its hash; converts to the hash for the Animator calls.
/// </summary>
[Serializable]
public struct AnimatorString
{
    [SerializeField]
    private string m_value;

    public string Value => m_value ?? string.Empty;
    public int Hash => Animator.StringToHash(Value);

    public static implicit operator int(AnimatorString value) => value.Hash;

    public override string ToString() => Value;
}
