/*
 * Announces game start and player readiness, passing whether a saved game was loaded; PostLoad
 * sets that flag. The large execution order places Start after the default-ordered scripts.
 * GameStarted fires in Start. PlayerReady fires right then if a player exists, otherwise on the
 * first player added, after which the subscription is dropped.
 */
using UnityEngine;

[DefaultExecutionOrder(32768)]
public class NewGameCallbacks : MonoBehaviour, ITrackingHandlerCallback<Player>, IPersistentBehaviourPostLoad
{
    public delegate void Callback(bool savedGameLoaded);

    public static event Callback GameStarted;
    public static event Callback PlayerReady;

    bool m_gameLoaded = false;

    private void OnDestroy()
    {
        TrackingHandler<Player>.Callbacks.Unsubscribe(this);
    }

    private void Start()
    {
        Debug.Log($"Game started, save loaded: {m_gameLoaded}");
        GameStarted?.Invoke(m_gameLoaded);

        if (Player.Players.Count > 0)
        {
            Debug.Log($"Player ready, save loaded: {m_gameLoaded}");
            PlayerReady?.Invoke(m_gameLoaded);
        }
        else
        {
            //nb: add subscription only when there are no instances
            TrackingHandler<Player>.Callbacks.Subscribe(this);
        }
    }

    void ITrackingHandlerCallback<Player>.OnAdded(Player instance)
    {
        // Unsubscribing first means only the first added player triggers PlayerReady.
        TrackingHandler<Player>.Callbacks.Unsubscribe(this);

        Debug.Log($"Player ready, save loaded: {m_gameLoaded}");
        PlayerReady?.Invoke(m_gameLoaded);
    }

    void ITrackingHandlerCallback<Player>.OnRemoved(Player instance)
    {
        //nb: unused
    }

    void IPersistentBehaviourPostLoad.PostLoad()
    {
        m_gameLoaded = true;
    }
}
