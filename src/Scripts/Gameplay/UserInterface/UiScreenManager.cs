using System.Collections.Generic;
using UnityEngine;

/// <summary>Stack of screens: the top one is shown, the others wait below it until it closes. Screens given as prefabs
/// are instantiated under the manager once and reused.</summary>
public abstract class UiScreenManager : MonoBehaviour
{
    [SerializeField, Tooltip("Screens that can be opened by name")]
    private UiScreen[] m_screens = EmptyArray<UiScreen>.Value;

    private readonly List<UiScreen> m_stack = new List<UiScreen>(8);
    private readonly Dictionary<UiScreen, UiScreen> m_instances = new Dictionary<UiScreen, UiScreen>();

    public IReadOnlyList<UiScreen> ScreenStack => m_stack;
    public UiScreen TopScreen => m_stack.Count > 0 ? m_stack[m_stack.Count - 1] : null;
    public bool IsActive => m_stack.Count > 0 && isActiveAndEnabled;

    public UiScreen FindScreenPrefab(string screenName)
    {
        foreach (var screen in m_screens)
        {
            if (screen != null && screen.name == screenName)
                return screen;
        }
        return NamedAssetStorage.GetValueOrDefault<UiScreen>(screenName);
    }

    /// <summary>The screen itself when it stands under this manager, else this manager's instance of the prefab.</summary>
    public UiScreen GetScreen(UiScreen screen)
    {
        if (screen == null || screen.transform.IsChildOf(transform))
            return screen;
        if (!m_instances.TryGetValue(screen, out var instance) || instance == null)
        {
            instance = Instantiate(screen, transform);
            instance.gameObject.SetActive(false);
            m_instances[screen] = instance;
        }
        return instance;
    }

    public bool IsOpened(UiScreen screen) => FindOpened(screen) != null;

    public UiScreen Open(string screenName) => Open(FindScreenPrefab(screenName));

    /// <summary>Puts the screen on top (moving it there when it is open already) and returns its instance.</summary>
    public UiScreen Open(UiScreen screen)
    {
        var instance = GetScreen(screen);
        var previous = TopScreen;
        if (instance == null || instance == previous)
            return instance;

        bool opening = !m_stack.Remove(instance);
        m_stack.Add(instance);
        instance.Manager = this;
        if (previous != null)
            SetShown(previous, false);
        SetShown(instance, true);
        if (opening)
            OnOpen(instance);
        return instance;
    }

    /// <summary>Closes the screen (or the instance of the prefab); false when it was not open.</summary>
    public bool Close(UiScreen screen) => CloseOpened(FindOpened(screen));

    public bool CloseTop() => CloseOpened(TopScreen);

    /// <summary>Empties the stack first, so the screens hide with the manager no longer active.</summary>
    public void CloseAll()
    {
        var screens = m_stack.ToArray();
        m_stack.Clear();
        for (int i = screens.Length - 1; i >= 0; i--)
            Closed(screens[i]);
    }

    private bool CloseOpened(UiScreen instance)
    {
        if (instance == null)
            return false;

        bool wasTop = instance == TopScreen;
        m_stack.Remove(instance);
        Closed(instance);
        if (wasTop && TopScreen != null)
            SetShown(TopScreen, true);
        return true;
    }

    private void Closed(UiScreen instance)
    {
        SetShown(instance, false);
        instance.OnClose();
        OnClosed(instance);
    }

    private UiScreen FindOpened(UiScreen screen)
    {
        if (screen == null)
            return null;
        if (m_stack.Contains(screen))
            return screen;
        return m_instances.TryGetValue(screen, out var instance) && m_stack.Contains(instance) ? instance : null;
    }

    private void SetShown(UiScreen screen, bool shown)
    {
        if (screen.gameObject.activeSelf == shown)
            return;
        screen.gameObject.SetActive(shown);
        if (!shown)
            OnHide(screen);
    }

    /// <summary>Screens destroyed by others leave the stack.</summary>
    protected virtual void Update()
    {
        var top = TopScreen;
        m_stack.RemoveAll(s => s == null);
        if (top == null && TopScreen != null)
            SetShown(TopScreen, true);
    }

    protected virtual void OnOpen(UiScreen screen) { }
    protected virtual void OnClosed(UiScreen screen) { }
    protected virtual void OnHide(UiScreen screen) { }
}

/// <summary>Screen manager with one instance, reached through <see cref="Instance"/>.</summary>
public abstract class UiScreenManager<T> : UiScreenManager where T : UiScreenManager<T>
{
    private static T s_instance;

    public static bool IsInitialized => s_instance != null;

    public static T Instance => s_instance != null ? s_instance : s_instance = FindFirstObjectByType<T>(FindObjectsInactive.Include);

    protected virtual void Awake() => s_instance = (T)this;

    protected virtual void OnDestroy()
    {
        if (s_instance == this)
            s_instance = null;
    }
}

// Namespaces of the game's UI code that scripts import; its types stand in the global namespace.
namespace UI { }
namespace Rock.UI { }
