/*
 * Lets the player steer the drillship from the map. A pointer press on this rect sets the point
 * under the pointer as the travel target, and keeping the left mouse button held keeps updating
 * it. The move input action nudges the target away from the train's current position. Local rect
 * coordinates become world positions by dividing by the map scale. The train controller is fetched
 * lazily through the UI context and forgotten on disable.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

public class MapTravelTargetUi : MonoBehaviour, IPointerDownHandler
{
    [SerializeField]
    private float m_moveDistance = 10;

    [NotNull, SerializeField]
    private MapUi m_map;

    [NotNull, SerializeField]
    private InputActionReference m_moveAction;

    private UiContext m_context;
    private TrainController m_controller;
    private bool m_holdingButton;

    private void Awake()
    {
        m_context = GetComponentInParent<UiContext>();
    }

    private void OnDisable()
    {
        m_controller = null;
    }

    private void Update()
    {
        // Holding is set only by OnPointerDown, so a drag that began outside this rect does not
        // steer; releasing the button clears it.
        if (!Input.GetMouseButton(0))
            m_holdingButton = false;
        else if (m_holdingButton)
        {
            SetTargetScreen(Input.mousePosition, null);
        }

        Vector2 deltaMove = m_moveAction.action.ReadValue<Vector2>();
        if (deltaMove.sqrMagnitude > 0 && TryGetController(out TrainController controller))
        {
            // Example: input (1,0) with m_moveDistance 10 aims 10 units along +x from the current
            // position, recomputed every frame the input is held.
            controller.GoTo(m_context.User, controller.Train.TravelPosition + deltaMove * m_moveDistance);
        }
    }

    void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
    {
        SetTargetScreen(eventData.position, eventData.pressEventCamera);
        m_holdingButton = true;
    }

    private void SetTargetScreen(Vector2 screenPoint, Camera screenCamera)
    {
        if (isActiveAndEnabled && RectTransformUtility.ScreenPointToLocalPointInRectangle((RectTransform)transform, screenPoint, screenCamera, out Vector2 local))
        {
            SetTarget(local / m_map.Scale);
        }
    }

    private bool TryGetController(out TrainController controller)
    {
        if (m_controller == null && m_context.Context != null)
        {
            m_controller = m_context.Context.GetComponent<TrainController>();
        }
        controller = m_controller;
        return controller != null;
    }

    /// <summary>
    /// Targets are dropped when the map shows a level other than the train's, or when the train is
    /// visible on the surface.
    /// </summary>
    private void SetTarget(Vector2 worldPosition)
    {
        // Attempt to travel to the given point if we're on the same level.
        if (TryGetController(out TrainController controller) && m_map.IslandLevel == controller.Train.TravelLevel && !controller.Train.IsVisibleOnSurface)
        {
            controller.GoTo(m_context.User, worldPosition);
        }
    }
}
