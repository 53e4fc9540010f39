/*
 * Drives main menu startup. The first Start in the process reads command line options and may go
 * straight to loading a save. Otherwise each Start begins the background scene unless a lobby join
 * is in progress. Outside the editor it then loads the intro scene bundle and scene and starts
 * game data loading, while Update mirrors loading progress on the slider. PlayIntro reuses the
 * intro scene load begun there, hides the menu and shows the intro.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class MainMenuBehaviour : MonoBehaviour {
    [SerializeField]
    private Slider m_progress;

    [SerializeField]
    private UnityEvent m_newGameScreen;
    
    [NotNull]
    [SerializeField]
    private BackgroundSceneLoader m_bgSceneLoader;

    private AsyncOperation m_introLoadOperation;

    private void Start() {
        // Static flag, so returning to the menu later does not reload the save or reopen the new
        // game screen.
        if ( !m_commandLineParsed ) {
            m_commandLineParsed = true;

            SavedGame load = GetGameLoad();

            if ( load != null ) {
                bool shouldCheckMods = !CommandLineArguments.Arguments.Contains( "-mods_resolved" );
                load.Load( false, shouldCheckMods );
                // Returning here skips background scene and bundle loading for this Start.
                return;
            }

            if ( CommandLineArguments.Arguments.Contains( "-newgame_screen" ) ) {
                m_newGameScreen.Invoke();
            }
        }

        if (!SteamLobbyJoin.JoiningLobby) {
            m_bgSceneLoader.StartLoadingBackgroundScene();
        }

        if ( !Application.isEditor ) {
            m_progress.normalizedValue = 0;
            
            StartCoroutine( LoadBundles() );
        } else {
            m_progress.normalizedValue = 1;
        }

        // m_start is set at subsystem registration, so this logs the time from then until the
        // first menu Start, once.
        if ( m_start != TimeOffset.Zero ) {
            Debug.Log( $"Game startup time: {m_start.Elapsed.MillisecondsF:0.0}ms" );
            m_start = default;
        }
    }

    private void Update() {
        // Overwrites the value set in Start every frame, so the slider always shows
        // GameDataLoader.Progress.
        m_progress.value = GameDataLoader.Progress;
    }

    private static bool m_commandLineParsed = false;
    private static bool m_bundleLoaded = false;
    private static TimeOffset m_start;

    [RuntimeInitializeOnLoadMethod( RuntimeInitializeLoadType.SubsystemRegistration )]
    private static void Init() {
        m_start = TimeOffset.Now;
    }

    private static SavedGame GetGameLoad() {
        var arguments = CommandLineArguments.Arguments;

        // Expects "+load <save>"; the length check rejects a trailing +load with no value, and a
        // save that does not exist yields null.
        if ( arguments.TryGetIndexOf("+load", out int index ) && arguments.Length > index + 1 ) {
            SavedGame game = new SavedGame( arguments[index + 1] );
            return game.Exists ? game : null;
        }

        return null;
    }

    public void PlayIntro() {
        StartCoroutine( StartIntroRoutine() );
    }

    private IEnumerator StartIntroRoutine() {
        UiScreenManager<MainMenuManager>.Instance.gameObject.SetActive( false );

        // In the editor LoadBundles never runs, so the scene load starts here instead.
        if ( m_introLoadOperation == null ) {
            m_introLoadOperation = SceneManager.LoadSceneAsync( GameConstants.IntroScenePath, LoadSceneMode.Additive );
        }

        yield return m_introLoadOperation;

        MainMenuVideo.SetEnabled( false );

        foreach ( var root in SceneManager.GetSceneByPath( GameConstants.IntroScenePath ).GetRoots() ) {
            root.SetActive( true );
        }
    }

    private IEnumerator LoadBundles() {
        // The intro bundle is opened only once per process; yielding the request waits until it
        // finishes.
        if ( !m_bundleLoaded ) {
            m_bundleLoaded = true;
            yield return AssetBundle.LoadFromFileAsync( Path.Combine( GameConstants.BundlePath, GameConstants.IntroSceneBundleName ) );
        }

        m_introLoadOperation = SceneManager.LoadSceneAsync( GameConstants.IntroScenePath, LoadSceneMode.Additive );
        yield return m_introLoadOperation;

        if ( !CommandLineArguments.Arguments.Contains( "-skip-preload" ) ) {
            GameDataLoader.StartLoadingData();
        }
    }
}
