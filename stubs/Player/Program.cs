// Stand-in for the Unity player executable: boots the game assembly with the main menu scene's objects, then runs frames
// until Application.Quit or `--frames N`; the game reads its other arguments from the command line, as in a Unity player.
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

        // The main menu scene's objects, built from the game's classes and activated once their serialized fields are set.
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
