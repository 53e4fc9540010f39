using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

/// <summary>
///     Handling for the "Restack" action (key press) on the <see cref="InventoryControlUi"/> UI element.
/// </summary>
public class InventoryRestackActionHandling : MonoBehaviour
{
    [NotNull]
    [SerializeField]
    private InputActionReference m_restackAction;

    private void Update()
    {
        var go = EventSystem.current.currentSelectedGameObject;
        if (m_restackAction.action.triggered && go != null &&
            go.TryGetComponentInParent<InventoryControlUi>(out var controlUi))
        {
            controlUi.Restack();
        }
    }
}
