using System;
using UnityEngine;

/// <summary>
///  Play animation when opening or closing a door.
/// </summary>
public class DoorUseAnimation : NetworkUseAnimation
{
    protected static UseConditionList<DoorUseAnimation> m_conditions = new UseConditionList<DoorUseAnimation>()
    {
        NetworkUseAnimation.m_conditions,

        {
            "CanOpen",
            UseConditionMode.Access,
            x => x.CanOpen,
            x => HudNotifications.Add("CannotOpenNotDeployed")
        },
        {
            "HasAccess",
            UseConditionMode.Access,
            x => x.CanOpenBy(CurrentUserContext.Current),
            x => HudNotifications.Add("CannotOpenNoAccess")
        }
    };

    private static UseActionList<DoorUseAnimation> m_actions = new UseActionList<DoorUseAnimation>()
    {
        { "Use", m_conditions, (s) => s.ServerUse()}
    };

    private Train m_train;
    private TrainCrew m_crew;
    private bool m_isExternal;

    /// <summary>
    ///  Player crew owner of the grid module or null if none.
    /// </summary>
    public TrainCrew Crew {
        get {
            return m_crew;
        }
    }

    /// <summary>
    ///  AI should interact with the module.
    /// </summary>
    public bool CanUseAI {
        get {
            return m_crew == null || m_crew.IsAiOwned;
        }
    }

    /// <summary>
    ///  True if the module is external.
    /// </summary>
    [Display]
    public bool IsExternal {
        get {
            return m_isExternal;
        }
    }

    /// <summary>
    ///  True if the module can be opened.
    /// </summary>
    [Display]
    public bool CanOpen {
        get {
            return !m_isExternal || m_train == null || m_train.State == TrainState.Deploy;
        }
    }

    /// <summary>
    ///  Snap to open if true.
    /// </summary>
    [Display]
    public bool Snap {
        get {
            return (m_isExternal && m_train != null && (m_train.State & (TrainState.Surface | TrainState.Underground | TrainState.Travel)) != 0);
        }
    }

    private System.Action m_trainStateChanged;
    private Routine m_delayClose;

    public DoorUseAnimation()
    {
        m_trainStateChanged = OnTrainStateChanged;
    }

    /// <summary>
    ///  Interaction actions provided by the component.
    /// </summary>
    public override UseActionList Actions {
        get {
            return m_actions.With(this);
        }
    }

    private void OnEnable()
    {
        m_train = GetComponentInParent<Train>();
        m_crew = m_train.TryGetComponentSafe<TrainCrew>();

        m_delayClose = new Routine(this, () =>
        {
                Open(false, false);
        }, Yield.WaitForFiveSeconds);

        var module = GetComponentInParent<GridModule>();
        m_isExternal = module != null && !module.IsInteriorModule;

        // Track train state
        if (m_train != null)
        {
            m_train.TrainStateChanged += m_trainStateChanged;

            OnTrainStateChanged();
        }
    }

    private void OnDisable()
    {
        if (m_train != null)
        {
            m_train.TrainStateChanged -= m_trainStateChanged;
            m_train = null;
        }

        m_delayClose.Stop();
    }

    public void Open(bool open, bool snap)
    {
        SetAnimationState(open, snap);
    }

    /// <summary>
    ///  True if the agent can open the module.
    /// </summary>
    public bool CanOpenBy(GameObject agent)
    {
        return m_crew == null || m_crew.CanUse(agent);
    }

    /// <summary>
    ///  Close soon.
    /// </summary>
    public void CloseSoon()
    {
        m_delayClose.Restart(null, Yield.WaitForFiveSeconds);
    }

    void OnTrainStateChanged()
    {
        if (!CanOpen)
        {
            Open(false, false);
        }
    }

    protected override void SetAnimationState(bool isOpen, bool snap)
    {
        base.SetAnimationState(isOpen && CanOpen, snap || Snap);
    }
}
