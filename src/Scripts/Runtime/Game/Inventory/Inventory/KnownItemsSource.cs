/*
 * Base for components that report known items. It stays in the IKnownItemsSource tracking list
 * only while enabled and while its team counts as a player. Subclasses supply SlotCount and Scan.
 */
using UnityEngine;

public abstract class KnownItemsSource : MonoBehaviour, IKnownItemsSource, ITeamChangeNotify
{
    [NotNull] [SerializeField] private Target m_target;

    private Team m_team;
    private bool m_isRegistered;

    public abstract int SlotCount { get; }

    public abstract void Scan(ItemMemory memory);

    protected virtual void Reset()
    {
        TryGetComponent(out m_target);
    }

    protected virtual void OnEnable()
    {
        // The team is read from the Target on the first enable and kept afterwards.
        if (m_team == null)
        {
            m_team = m_target.Team;
        }
        Register(m_team.IsPlayer());
    }

    protected virtual void OnDisable()
    {
        Register(false);
    }

    /// <summary>
    /// The m_isRegistered flag keeps add and remove paired, so repeated enables or team notices do
    /// not register this twice.
    /// </summary>
    private void Register(bool register)
    {
        if (register && !m_isRegistered)
        {
            TrackingHandler<IKnownItemsSource>.AddInstance(this);
            m_isRegistered = true;
        }
        else if (!register && m_isRegistered)
        {
            TrackingHandler<IKnownItemsSource>.RemoveInstance(this);
            m_isRegistered = false;
        }
    }

    /// <summary>
    /// Rechecks the cached team, so the source joins or leaves scanning when that team's player
    /// status changes.
    /// </summary>
    void ITeamChangeNotify.OnTeamChanged()
    {
        Register(m_team.IsPlayer());
    }
}
