/*
 * Holds a UiHitDefinition for its object. Editor validation requires a Health component on the
 * same GameObject.
 */
using UnityEngine;

public class UiHitEffect : MonoBehaviour
{
    [SerializeField]
    [NotNull]
    private UiHitDefinition m_definition = null;

    public UiHitDefinition Definition { get => m_definition; set => m_definition = value; }

    [Validate("UiHitEffect component must be on the same GameObject as Health component")]
    protected bool ValidateHasHealth => TryGetComponent<Health>(out _);
}
