using System.Collections.Generic;
using UnityEngine;

/// <summary>Layer of input (game, UI window, chat...): while enabled it has the input unless an enabled layer of a
/// higher priority takes it (a window's layer above the game's ones).</summary>
public class InputComponent : MonoBehaviour
{
    private static readonly List<InputComponent> s_enabled = new List<InputComponent>(16);

    [SerializeField, Tooltip("Enabled layers of a higher priority take the input from this one")]
    private int m_priority;

    public bool HasInput
    {
        get
        {
            if (!isActiveAndEnabled)
                return false;
            foreach (var other in s_enabled)
            {
                if (other.m_priority > m_priority)
                    return false;
            }
            return true;
        }
    }

    protected virtual void OnEnable() => s_enabled.Add(this);

    protected virtual void OnDisable() => s_enabled.Remove(this);

    protected virtual void Update() { }
}

/// <summary>Control scheme (binding group) of an input action asset, e.g. "Keyboard&amp;Mouse" or "Gamepad".</summary>
[System.Serializable]
public struct InputSchemeReference
{
    [SerializeField] private UnityEngine.InputSystem.InputActionAsset m_asset;
    [SerializeField] private string m_bindingGroup;

    public UnityEngine.InputSystem.InputActionAsset Asset => m_asset;
    public string BindingGroup => m_bindingGroup;
}
