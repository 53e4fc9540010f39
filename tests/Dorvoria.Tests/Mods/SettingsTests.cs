/*
 * Tests of the options screen and the options file it saves. The constructor swaps in an audio
 * config whose mixer groups the options can set, and Dispose deletes the options file, reloads the
 * options and puts the default config back. OpenScreen fills every Selectable field of OptionsUi
 * through reflection, and the tests drive those widgets, load a broken file, and check the
 * drillship dependency check of the startup settings.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using Xunit;

namespace Dorvoria.Tests.Mods
{
    // The options screen and the options file it saves to.
    [Collection("Engine")]
    public class SettingsTests : SceneTest
    {
        /// <summary>
        /// The default config is kept so Dispose can restore it.
        /// </summary>
        private readonly AudioConfig m_defaults = GlobalConfig<AudioConfig>.Value, m_audio = ScriptableObject.CreateInstance<AudioConfig>();

        // The audio config as the config bundle registers it: its mixer groups, whose volumes the options set.
        public SettingsTests()
        {
            // The three groups share one group and mixer.
            m_audio.MusicGroup = m_audio.UiGroup = m_audio.NotificationGroup = new AudioMixerGroup { audioMixer = new AudioMixer() };
            GlobalConfig<AudioConfig>.Value = m_audio;
        }

        public override void Dispose()
        {
            // Deleting and reloading makes the next test start from the default options.
            File.Delete(Options.Path);
            Options.Reload();
            GlobalConfig<AudioConfig>.Value = m_defaults;
            Object.DestroyImmediate(m_audio);
            base.Dispose();
        }

        // The screen with its widgets: sliders wide enough for every option, dropdowns with four entries.
        private Dictionary<string, Selectable> OpenScreen()
        {
            var go = New("Options");
            var widgets = new Dictionary<string, Selectable>();
            // Every private instance field of OptionsUi whose type derives from Selectable gets a
            // widget of exactly that type, named after the field.
            foreach (var field in typeof(OptionsUi).GetFields(BindingFlags.Instance | BindingFlags.NonPublic).Where(f => f.FieldType.IsSubclassOf(typeof(Selectable))))
            {
                var widget = widgets[field.Name] = (Selectable)New(field.Name, go).AddComponent(field.FieldType);
                // A maximum of 1000 keeps option values such as a field of view of 90 from being
                // clamped.
                if (widget is Slider slider) slider.maxValue = 1000;
                if (widget is TMP_Dropdown dropdown) dropdown.AddOptions(new List<string> { "0", "1", "2", "3" });
            }
            // The dictionary is passed as name and value pairs, so each widget lands in the field
            // of its name.
            Add<OptionsUi>(go, widgets.SelectMany(w => new object[] { w.Key, w.Value }).ToArray());
            go.SetActive(true);
            return widgets;
        }

        [Fact]
        public void SavedOptionsAreRestoredWhenTheScreenIsCancelled()
        {
            // No file, so the options start from their defaults.
            File.Delete(Options.Path);
            Options.Reload();
            var widgets = OpenScreen();
            var screen = widgets["m_fov"].GetComponentInParent<OptionsUi>();
            var (fov, autoSave) = ((Slider)widgets["m_fov"], (TMP_Dropdown)widgets["m_autoSave"]);
            ((Toggle)widgets["m_toggleSprint"]).isOn = false;
            fov.value = 90;
            // Dropdown index 3 is saved as 30 minutes, as the assertion below shows.
            autoSave.value = 3;
            screen.Save();
            fov.value = 60;
            autoSave.value = 0;
            // Cancel throws away the unsaved 60 and index 0, and after a frame the widgets show
            // the saved values again.
            screen.Cancel();
            RunFrames(1);

            Assert.Equal((90f, 30, false), (Options.Instance.Fov, Options.Instance.AutoSaveMinutes, Options.Instance.ToggleSprint));
            Assert.Equal((90f, 3), (fov.value, autoSave.value));
        }

        [Fact]
        public void AnUnreadableOptionsFileLeavesTheDefaults()
        {
            // The JSON is cut off, so reading it fails and the field of view stays at its default
            // of 75.
            File.WriteAllText(Options.Path, "{ \"m_fov\": 90, ");
            Options.Reload();
            Assert.Equal(75f, Options.Instance.Fov);
            Assert.Contains(Log, l => l.Contains("Error loading options"));
        }

        // The start button's dependency check for a drillship of the player's, on a screen without a workshop downloader.
        [Fact]
        public void APlayersDrillshipNeedsNoDependenciesWithoutADownloader()
        {
            var folder = Directory.CreateDirectory(Path.Combine(DrillshipUploader.DrillshipsPath, "tests-startup")).FullName;
            // A save with an empty component list, found by the name the dropdown shows.
            File.WriteAllText(Path.Combine(folder, "Digger.save"), "{ \"Components\": [] }");
            try
            {
                var go = New("Startup settings");
                var drillships = Add<TMP_Dropdown>(New("Drillships", go));
                drillships.AddOptions(new List<string> { "Digger" });
                var settings = Add<StartupSettings>(go, "m_drillshipsDropdown", drillships);
                go.SetActive(true);
                Assert.NotNull(settings.GetSelectedDrillshipPath());
                Assert.True(settings.CheckDependencies());
            }
            finally { Directory.Delete(folder, true); }
        }
    }
}
