/*
 * Acts as a static front for a tutorial screen. Start finds the named screen prefab through
 * PriorityWindowManager and keeps that screen's TutorialScreen component, and the static methods
 * pass their work on to it. Every public call except TryGetTutorial first goes through
 * CheckInstanceReady. The first successful check also queues each enabled help page the local
 * player has not visited yet. The singleton slot is set in OnEnable and cleared in OnDisable, so
 * while the component is disabled these calls do nothing or return false.
 */
using UnityEngine;

public class TutorialScreenDirector : MonoBehaviour
{
    public static TutorialScreenDirector Instance => m_instance;

    private static TutorialScreenDirector m_instance;
    private TutorialScreen m_tutorialScreen;

    [NotNull, SerializeField]
    private string m_tutorialScreenName = "Tutorial";

    private PlayerHelp m_playerHelp;
    private bool m_tutorialsLoaded = false;

    private void OnEnable()
    {
        m_instance = this;
    }

    private void OnDisable()
    {
        m_instance = null;
    }

    private void Start()
    {
        // If no prefab matches the name, m_tutorialScreen stays null and every ready check keeps
        // returning false.
        var screen = PriorityWindowManager.Instance.FindScreenPrefab(m_tutorialScreenName);

        if(screen != null)
            m_tutorialScreen = PriorityWindowManager.Instance.GetScreen(screen).TryGetComponentSafe<TutorialScreen>();
    }

    /// <summary>
    /// Reads the shared tutorial table directly, so it works even when no director instance exists.
    /// </summary>
    public static bool TryGetTutorial(Rock.Text.StringSpan pageId, out SidescreenTutorial tutorial)
    {
        return RuntimeAssetCache<GameResources>.Instance.Tutorials.TryGetValue(pageId, out tutorial);
    }

    public static bool HasTutorialsToShow()
    {
        return CheckInstanceReady() && Instance.m_tutorialScreen.HasTutorials();
    }

    public static void AddTutorial(SidescreenTutorial tutorial)
    {
        if(CheckInstanceReady())
            Instance.m_tutorialScreen.AddTutorial(tutorial);
    }

    public static bool CloseTutorialScreen()
    {
        return CheckInstanceReady() && PriorityWindowManager.Instance.Close(Instance.m_tutorialScreen);
    }

    public static void OpenTutorialScreen()
    {
        if(CheckInstanceReady())
            Instance.OpenTutorialScreenInternal();
    }
    //-----private funcitons------
    private static bool CheckInstanceReady()
    {
        if(Instance == null || Instance.m_tutorialScreen == null)
            return false;

        // The load runs here, so the screen already holds the unvisited pages before the caller
        // adds, opens or queries anything.
        Instance.LoadTutorials();
        return true;
    }

    private void OpenTutorialScreenInternal()
    {
        if(!PriorityWindowManager.Instance.IsOpened(m_tutorialScreen))
            PriorityWindowManager.Instance.Open(m_tutorialScreen);
    }

    private void LoadTutorials()
    {
        // The loaded flag is set only once the player's help data has been obtained; until then
        // the load is tried again on each ready check.
        if(!m_tutorialsLoaded && m_tutorialScreen != null && Player.Local.TryCacheComponentSafe(ref m_playerHelp))
        {
            m_tutorialsLoaded = true;

            foreach(var page in EnabledHelpPages.Instance.EnabledPages)
            {
                // Pages with no entry in the tutorial table, or already listed in VisitedPages,
                // are skipped.
                if(RuntimeAssetCache<GameResources>.Instance.Tutorials.TryGetValue(page, out var tutorial))
                {
                    if(!m_playerHelp.VisitedPages.Contains(page))
                        m_tutorialScreen.AddTutorial(tutorial);
                }
            }
        }
    }
}
