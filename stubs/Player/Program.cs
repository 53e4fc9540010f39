// Stand-in for the Unity player executable: starts the game assembly as the engine would. It runs the
// [RuntimeInitializeOnLoadMethod]s, builds the main menu scene's objects from the game's own classes (found by name, so a
// class not built yet is reported and skipped) and the console reader, runs frames until Application.Quit or `--frames N`,
// and exits 0. The game reads its other arguments (+load <save>, -newgame_screen, -skip-preload, -mods_resolved...) from the process
// command line, as in a Unity player.
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;

namespace UnityPlayer
{
    public static class Program
    {
        private static Assembly s_Game;

        public static int Main(string[] args)
        {
            int frames = -1;
            for (int i = 0; i < args.Length - 1; i++)
                if (args[i] == "--frames" && int.TryParse(args[i + 1], out int n)) frames = n;

            s_Game = Assembly.Load("Assembly-CSharp");
            PlayerLoopRunner.Boot(s_Game, StaticField("GameConstants", "MenuScenePath") as string ?? "MainMenu", CreateMainMenu);
            int run = PlayerLoopRunner.Run(frames);
            System.Console.WriteLine($"Dorvoria: {run} frames run{(PlayerLoopRunner.QuitRequested ? ", quit by the game" : "")}.");
            return 0;
        }

        // The main menu scene: the screen manager with MenuUtils, the progress slider, the background scene loader, the
        // new-game screen, and MainMenuBehaviour with its serialized fields. Objects are activated once their fields are set.
        private static void CreateMainMenu()
        {
            // The console reader: lines typed on the standard input run as console commands, in every scene.
            var console = new GameObject("ConsoleReader");
            UnityEngine.Object.DontDestroyOnLoad(console);
            Add(console, "ConsoleReaderBehaviour");

            var root = new GameObject("MainMenu", typeof(RectTransform));
            root.SetActive(false);
            Add(root, "UnityEngine.Canvas");
            var manager = Add(root, "MainMenuManager");
            Add(root, "MenuUtils");
            var slider = Add(Child(root, "Progress"), "UnityEngine.UI.Slider");
            var loader = Add(Child(root, "BackgroundSceneLoader"), "BackgroundSceneLoader");
            var newGameObject = Child(root, "NewGameScreen");
            newGameObject.SetActive(false);
            var newGameScreen = Add(newGameObject, "UiScreen");

            var newGameEvent = new UnityEvent();
            newGameEvent.AddListener(() =>
            {
                Debug.Log("Main menu: opening the new-game screen");
                if (manager != null && newGameScreen != null) manager.GetType().GetMethod("Open", new[] { newGameScreen.GetType() })?.Invoke(manager, new object[] { newGameScreen });
                else newGameObject.SetActive(true);
            });

            var menu = Add(root, "MainMenuBehaviour");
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

        private static Component Add(GameObject go, string typeName)
        {
            var type = s_Game.GetType(typeName) ?? typeof(UnityEngine.Object).Assembly.GetType(typeName);
            if (type != null && typeof(Component).IsAssignableFrom(type)) return go.AddComponent(type);
            Debug.LogWarning($"Start: {typeName} is not in the build yet; '{go.name}' goes without it.");
            return null;
        }

        private static void SetField(Component target, string field, object value)
        {
            var f = target?.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (f != null && value != null && f.FieldType.IsInstanceOfType(value)) f.SetValue(target, value);
        }

        private static object StaticField(string typeName, string field)
        {
            try { return s_Game.GetType(typeName)?.GetField(field, BindingFlags.Static | BindingFlags.Public)?.GetValue(null); }
            catch (Exception e) { Debug.LogException(e); return null; }
        }
    }
}
