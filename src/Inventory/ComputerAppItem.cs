using UnityEngine;

/// <summary>An app of the hand computer, placed in its slots like an item.</summary>
[CreateAssetMenu(menuName = "Items/Computer App")]
public class ComputerAppItem : ItemDefinition
{
}

/// <summary>The behaviour an app of the hand computer switches on and off.</summary>
public interface IComputerAppRuntime
{
    ComputerAppItem Item { get; }
    /// <summary>The state is kept when the computer is put away (e.g. a flashlight stays on).</summary>
    bool PersistentState { get; }
    bool IsAvailable { get; }
    bool IsOn { get; }
    void SetState(bool isOn, bool isInitialState, bool isLocalPlayer);
}
