/*
 * Drives a travel button slot that shows exactly one of four buttons (down, up, cancel, link) over
 * a fill overlay. It reads the train of the controller found through the UI context on enable.
 * Update maps the train state to the button to show, whether it can be clicked, and a signed fill
 * value. The listeners added in Awake send clicks to the controller along with the context user.
 * The link button depends on raycasting the UI at m_center for a TravelTargetUi, and clicking it
 * raycasts again and sets that target.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TravelButtonUi : MonoBehaviour
{
    private enum ButtonKind
    {
        Surface,
        Underground,
        Cancel,
        Link
    };

    /// <summary>
    /// Static, so one buffer is shared by all instances.
    /// </summary>
    private static List<RaycastResult> m_tmpRaycastList = new List<RaycastResult>(8);

    [NotNull]
    [SerializeField]
    private Button m_buttonGoDown;
    [NotNull]
    [SerializeField]
    private Button m_buttonGoUp;
    [NotNull]
    [SerializeField]
    private Button m_buttonCancel;
    [NotNull]
    [SerializeField]
    private Button m_buttonLink;
    [NotNull]
    [SerializeField]
    private Image m_overlay;
    [NotNull]
    [SerializeField]
    private RectTransform m_center;

    private UiContext m_context;
    private TrainController m_controller;
    private Train m_train;

    private void Awake()
    {
        m_context = GetComponentInParent<UiContext>();
        m_buttonGoDown.onClick.AddListener(GoUnderground);
        m_buttonGoUp.onClick.AddListener(GoSurface);
        m_buttonCancel.onClick.AddListener(Cancel);
        m_buttonLink.onClick.AddListener(GoThroughLink);
    }

    private void OnEnable()
    {
        // If no controller is found, m_train stays null and Update shows a disabled down button
        // with a full overlay.
        m_context.Context.TryGetComponentSafe(out m_controller);
        m_train = m_controller != null ? m_controller.Train : null;
    }

    private void OnDisable()
    {
        m_train = null;
    }

    private void Update()
    {
        if(m_train == null)
        {
            SetState(ButtonKind.Underground, false, 1f);
            return;
        }
        else if(m_train.State == TrainState.Surface)
        {
            if(m_train.CanCancelSurface)
            {
                // Progress goes from 0 at the path start to 1 at the cancel position. The overlay
                // shows that progress from origin 0.
                var progress = Mathf.InverseLerp(m_train.Path.StartPosition, m_train.SurfaceCancelPosition, m_train.Position);
                SetState(ButtonKind.Cancel, true, 1f - progress, false);
            }
            else
            {
                var elapsed = m_train.GetStateElapsedTime(TrainState.Surface);
                var total = m_train.GetStateTotalTime(TrainState.Deploy) + m_train.GetStateTotalTime(TrainState.Surface);
                // Negative values fill from origin 1. Example: 4 s into surface, with deploy 5 and
                // surface 10, gives 4/15 - 1 ≈ -0.73, so 73% is filled from the far side.
                SetState(ButtonKind.Underground, false, elapsed / total - 1f);
            }
        }
        else if(m_train.State == TrainState.Deploy)
        {
            if(m_train.HasFinished)
            {
                SetState(ButtonKind.Underground, true, 0f);
            }
            else
            {
                var surfaceTime = m_train.GetStateTotalTime(TrainState.Surface);
                // Deploy continues the surface bar by adding the full surface time.
                var elapsed = surfaceTime + m_train.GetStateElapsedTime(TrainState.Deploy);
                var total = surfaceTime + m_train.GetStateTotalTime(TrainState.Deploy);
                SetState(ButtonKind.Underground, false, elapsed / total - 1f);
            }
        }
        else if(m_train.State == TrainState.Pack)
        {
            if(m_train.Target == m_train.Location)
            {
                var surfaceTime = m_train.GetStateTotalTime(TrainState.Surface);
                var total = surfaceTime + m_train.GetStateTotalTime(TrainState.Deploy);
                // The same deploy-bar formula the progress bar uses: surface time less pack total
                // plus pack elapsed.
                var elapsed = surfaceTime - m_train.GetStateTotalTime(TrainState.Pack) + m_train.GetStateElapsedTime(TrainState.Pack);
                SetState(ButtonKind.Underground, false, elapsed / total - 1f);
            }
            else
            {
                var packElapsed = m_train.GetStateElapsedTime(TrainState.Pack);
                var packTotal = m_train.GetStateTotalTime(TrainState.Pack);
                // Packing towards another location offers a cancel, with the overlay showing the
                // pack fraction already elapsed.
                SetState(ButtonKind.Cancel, true, 1f - packElapsed / packTotal, false);
            }
        }
        else if(m_train.State == TrainState.Underground)
        {
            var packTime = m_train.GetStateTotalTime(TrainState.Pack);
            var elapsed = packTime + m_train.GetStateElapsedTime(TrainState.Underground);
            var total = packTime + m_train.GetStateTotalTime(TrainState.Underground);
            // The same continuation scheme as deploy, using pack plus underground times.
            SetState(ButtonKind.Surface, false, elapsed / total - 1f);
        }
        else if(RaycastTunnelLink(out var tunnelLink))
        {
            SetState(ButtonKind.Link, true, 0f);
        }
        else
        {
            // When surfacing isn't possible, the up button is disabled and fully covered.
            SetState(ButtonKind.Surface, m_train.CanSurface, m_train.CanSurface ? 0 : 1);
        }
    }

    private bool RaycastTunnelLink(out TravelTargetUi link)
    {
        var raycaster = GetComponentInParent<GraphicRaycaster>();
        if(raycaster != null)
        {
            using(m_tmpRaycastList.Temporary())
            {
                PointerEventData eventDataCurrentPosition = new PointerEventData(EventSystem.current);
                eventDataCurrentPosition.position = m_center.position.GetXY();

                raycaster.Raycast(eventDataCurrentPosition, m_tmpRaycastList);

                foreach(var result in m_tmpRaycastList)
                {
                    if(result.gameObject.TryGetComponent(out link))
                        return true;
                }
            }
        }

        link = null;
        return false;
    }

    /// <summary>
    /// Converts a fill amount into the signed form. Example: fillAmount 0.7 with leftFill false
    /// gives (1 - 0.7) = 0.3, positive, so 30% from origin 0.
    /// </summary>
    private void SetState(ButtonKind button, bool interactable, float fillAmount, bool leftFill)
    {
        SetState(button, interactable, (1f - fillAmount) * (leftFill ? -1 : 1));
    }

    /// <summary>
    /// All four buttons share the same interactable flag, but only the chosen one is active. The
    /// sign selects the fill origin: zero or more gives 0 and negative gives 1. The magnitude is
    /// the fill amount.
    /// </summary>
    private void SetState(ButtonKind button, bool interactable, float leftFill)
    {
        m_buttonGoDown.gameObject.SetActive(button == ButtonKind.Underground);
        m_buttonGoUp.gameObject.SetActive(button == ButtonKind.Surface);
        m_buttonCancel.gameObject.SetActive(button == ButtonKind.Cancel);
        m_buttonLink.gameObject.SetActive(button == ButtonKind.Link);

        m_buttonGoDown.interactable = interactable;
        m_buttonGoUp.interactable = interactable;
        m_buttonCancel.interactable = interactable;
        m_buttonLink.interactable = interactable;

        m_overlay.fillOrigin = leftFill >= 0f ? 0 : 1;
        m_overlay.fillAmount = Mathf.Abs(leftFill);
    }

    public void GoSurface()
    {
        m_controller.GoSurface(m_context.User);
    }

    public void GoUnderground()
    {
        // Ignored unless the train is on the surface.
        if(m_train.IsOnSurface)
            m_controller.GoUnderground(m_context.User);
    }

    public void Cancel()
    {
        // Cancelling while surfacing sends the train back underground. Cancelling during pack
        // sends it back to the surface.
        if(m_train.State == TrainState.Surface && m_train.CanCancelSurface)
            m_controller.GoUnderground(m_context.User);
        else if(m_train.State == TrainState.Pack)
            m_controller.GoSurface(m_context.User);
    }

    public void GoThroughLink()
    {
        // Raycasts again at click time, so the link used is whatever is under m_center now.
        if(RaycastTunnelLink(out var tunnelLink))
            tunnelLink.SetTarget();
    }
}
