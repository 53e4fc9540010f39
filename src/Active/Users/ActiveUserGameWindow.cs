/*
 * Names a game window and resolves its prefab from GameWindows by that name, caching it until
 * Window is set again.
 */
using UnityEngine;
using UnityEngine.Events;

public class ActiveUserGameWindow : MonoBehaviour {

    [NotNull, SerializeField] string m_window;

    [Tooltip("Keep window open when user stops using the object")]
    [SerializeField] bool m_keepOpen;

    GameWindow m_prefab;

    public string Window { 
        get => m_window;
        set {
            m_window = value;
            m_prefab = null;
        }
    }

    public bool KeepOpen {
        get => m_keepOpen;
        set => m_keepOpen = value;
    }

    public GameWindow WindowPrefab {
        get {
            // On failure the lookup repeats at each access, logging an error every time.
            if (m_prefab == null && !GameWindows.TryGet(m_window, out m_prefab))
                Debug.LogError("Cannot find window " + m_window + " in GameWindows!");
            return m_prefab;
        }
    }
}
