// Stand-in for the Unity player executable: starts the game assembly as the engine would. It runs the
// [RuntimeInitializeOnLoadMethod]s, builds the main menu scene's objects from the game's own classes with their serialized
// fields set as the scene sets them, and the console reader, then runs frames until Application.Quit or `--frames N`, and
// exits 0. The game reads its other arguments (+load <save>, -newgame_screen, -skip-preload, -mods_resolved...) from the
// process command line, as in a Unity player.
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UnityPlayer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int frames = -1;
            for (int i = 0; i < args.Length - 1; i++)
                if (args[i] == "--frames" && int.TryParse(args[i + 1], out int n)) frames = n;

            PlayerLoopRunner.Boot(typeof(MainMenuBehaviour).Assembly, GameConstants.MenuScenePath, CreateMainMenu);
            int run = PlayerLoopRunner.Run(frames);
            System.Console.WriteLine($"Dorvoria: {run} frames run{(PlayerLoopRunner.QuitRequested ? ", quit by the game" : "")}.");
            return 0;
        }

        // The main menu scene: the screen manager with MenuUtils, the progress slider, the background scene loader, the
        // new-game screen (its event opens that screen through MenuUtils), and MainMenuBehaviour with its serialized fields.
        // Objects are activated once their fields are set. The console reader runs lines typed on the standard input.
        private static void CreateMainMenu()
        {
            var console = new GameObject("ConsoleReader", typeof(MainMenuBehaviour).Assembly.GetType("ConsoleReaderBehaviour"));
            Object.DontDestroyOnLoad(console);

            var root = new GameObject("MainMenu", typeof(RectTransform), typeof(Canvas));
            root.SetActive(false);
            root.AddComponent<MainMenuManager>();
            var menuUtils = root.AddComponent<MenuUtils>();
            var slider = Child(root, "Progress").AddComponent<Slider>();
            var loader = Child(root, "BackgroundSceneLoader").AddComponent<BackgroundSceneLoader>();
            var newGameObject = Child(root, "NewGameScreen");
            newGameObject.SetActive(false);
            var newGameScreen = newGameObject.AddComponent<UiScreen>();

            var newGameEvent = new UnityEvent();
            newGameEvent.AddListener(() =>
            {
                menuUtils.OpenMainMenu(newGameScreen);
                Debug.Log($"Main menu: the new-game screen is {(UiScreenManager<MainMenuManager>.Instance.IsOpened(newGameScreen) ? "open" : "not open")}");
            });

            var menu = root.AddComponent<MainMenuBehaviour>();
            SetField(menu, "m_progress", slider);
            SetField(menu, "m_bgSceneLoader", loader);
            SetField(menu, "m_newGameScreen", newGameEvent);
            root.SetActive(true);
        }

        private static GameObject Child(GameObject parent, string name)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        private static void SetField(Component target, string field, object value) =>
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
    }
}
