/*
 * Listens for damage events and shows a HUD notification when the local player caused the hit but
 * is not part of this train's crew.
 */
using UnityEngine;

public class WrongDamageNotification : EventHandlerBehaviour<DamageEvent>, IHitTarget
{
    [NotNull]
    [SerializeField]
    [Tooltip("Notifies player when hitting enemy drillship core")]
    private HudNotification m_damageNotification = default;

    private TrainCrew m_crew;

    protected override void Awake()
    {
        base.Awake();
        m_crew = GetComponentInParent<TrainCrew>();
    }

    protected override void OnEvent(DamageEvent args)
    {
        if (args.TryGetToolUser(out ToolUser user) && user.gameObject == Player.Local)
        {
            if (!m_crew.IsCrew(Player.Local))
            {
                // Removed first so that a repeated hit re-adds the notification instead of adding
                // it while it is still present.
                HudNotifications.Remove(m_damageNotification);
                HudNotifications.Add(m_damageNotification);
            }
        }
    }
}
