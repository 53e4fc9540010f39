/*
 * Map marker for a train travel target. Assigning Target refreshes the tooltip. A pointer-down, or
 * a call to SetTarget, orders the train controller to go there. The tooltip shows an island link's
 * top or bottom name depending on the map level, a landing site's lava tooltip, or otherwise the
 * target's name.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class TravelTargetUi : MonoBehaviour, IPointerDownHandler
{
    [NotNull]
    [SerializeField]
    private MapUi m_mapUi;
    [SerializeField]
    private TooltipText m_tooltip;

    private UiContext m_context;
    private ITrainTarget m_target;

    /// <summary>
    /// Exposes the target for display as a Unity Object. It is null when the target isn't one.
    /// </summary>
    [Display(25)]
    private Object Editor_Target => m_target as Object;

    public ITrainTarget Target
    {
        get
        {
            return m_target;
        }

        set
        {
            m_target = value;
            UpdateUi();
        }
    }

    private void Awake()
    {
        m_context = GetComponentInParent<UiContext>();
    }

    private void Start()
    {

    }

    private void UpdateUi()
    {
        if(m_tooltip != null)
        {
            if(m_target is IslandLevelLink link)
            {
                // Shows the name of the end of the link that differs from the level the map is
                // showing: on the top level it shows BottomName, and on any other level TopName.
                m_tooltip.Text = m_mapUi.IslandLevel == link.TopLevel ? link.TopName : link.BottomName;
            }
            else if(m_target is LandingSite landingSite && landingSite.TryGetComponent<LavaSourceTooltip>(out var lavaTooltip))
            {
                m_tooltip.Text = lavaTooltip.GetTooltip();
            }
            else
            {
                m_tooltip.Text = m_target?.Name;
            }
        }
    }

    void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
    {
        if(isActiveAndEnabled)
        {
            SetTarget();
            // Refreshes the tooltip after the travel order, while the object is active and
            // enabled.
            UpdateUi();
        }
    }

    public void SetTarget()
    {
        // Does nothing when there is no controller or no target.
        if(m_context.Context.TryGetComponentSafe(out TrainController controller) && m_target != null)
        {
            // On a surface map, a landing site is accepted only once the train has finished
            // deploying, and only its TravelPosition is sent. Every other case passes the whole
            // target.
            if(m_mapUi.Surface
                && m_target.TryCast(out LandingSite landingSite))
            {
                if(controller.Train.State == TrainState.Deploy && controller.Train.HasFinished)
                    controller.GoTo(m_context.User, landingSite.TravelPosition);
            }
            else
            {
                controller.GoTo(m_context.User, m_target);
            }
        }
    }
}
