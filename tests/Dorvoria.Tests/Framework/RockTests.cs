using System.Collections.Generic;
using System.Linq;
using System.Text;
using Rock.Text;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using Xunit;

namespace Dorvoria.Tests.Framework
{
    // Collections, text, math and time of the Rock framework, through the game classes that use them.
    [Collection("Engine")]
    public class RockTests : SceneTest
    {
        [Fact]
        public void TrackedInstancesFollowTheEnableOrderThroughALiveReader()
        {
            // Read before the zones exist. The asserts below still see later changes, so Instances
            // is read live rather than as a snapshot.
            var instances = BlastWaveSafeZone.Instances;
            // Zones left by other tests of the collection may still be listed, so only those past
            // this count are checked.
            int before = instances.Count;
            var zones = new[] { "A", "B", "C" }.Select(name => Add<BlastWaveSafeZone>(New(name))).ToArray();
            foreach (var zone in zones) zone.gameObject.SetActive(true);
            // Disabling and enabling again moves B behind C, because the list keeps the order of
            // the last enable: A, C, B.
            zones[1].enabled = false;
            zones[1].enabled = true;
            Assert.Equal(new[] { zones[0], zones[2], zones[1] }, instances.Skip(before));
            // Instance is the zone enabled last.
            Assert.Same(zones[1], BlastWaveSafeZone.Instance);
            // Removing C from the end keeps A before B.
            zones[2].enabled = false;
            Assert.Equal(new[] { zones[0], zones[1] }, instances.Skip(before));
        }

        [Fact]
        public void ServerInputHistoryReplaysTheFramesReceivedAcrossTheByteWrap()
        {
            var history = new ServerInputHistory<int>();
            // Frames 255 and 0 are never set, and going from 254 to 1 crosses the wrap of the byte
            // frame counter.
            history.Set(254, 1);
            history.Set(1, 3);
            history.Set(1, 9); // frame already received: ignored
            // Only the two received frames are buffered, not the gap between them.
            Assert.Equal(2, history.BufferSize);
            var replayed = new List<(byte, int)>();
            // Four pops cover frames 254, 255, 0 and 1.
            for (int i = 0; i < 4; i++)
            {
                history.Pop(out byte frame, out int input);
                replayed.Add((frame, input));
            }
            // Missing frames repeat the last input.
            Assert.Equal(new (byte, int)[] { (254, 1), (255, 1), (0, 1), (1, 3) }, replayed);
            Assert.Equal(0, history.BufferSize);
        }

        [Fact]
        public void NumberFormatterWritesTheScaledValueWithItsDigitsAndGroups()
        {
            var formatter = ScriptableObject.CreateInstance<PropertyNumberFormatter>();
            // 12.3456 × 100 = 1234.56. One decimal gives 1234.6, which is grouped as 1,234.6.
            formatter.NumberDecimalDigits = 1;
            formatter.Multiplier = 100;
            formatter.NumberGroupSeparator = ",";
            var text = new StringBuilder();
            formatter.Format(12.3456f, "+{0} %", text);
            formatter.Format(7f, " [{0,5:00}]", text); // the item's format and alignment override the formatter's digits
            // The second call gives 7 × 100 = 700, right-aligned to five characters.
            Assert.Equal("+1,234.6 % [  700]", text.ToString());
            Object.DestroyImmediate(formatter);
        }

        [Fact]
        public void AFloatInAPlainFormatItemIsWrittenInItsShortForm()
        {
            var text = Add<TextMeshProUGUI>(New("Text"));
            // A plain {0} writes 0.1 without the extra digits of the float's binary value, while
            // {1:0.00} still writes 2.5 as 2.50.
            text.SetTextFormat("{0} / {1:0.00} t", 0.1f, 2.5f);
            Assert.Equal("0.1 / 2.50 t", text.text);
        }

        [Fact]
        public void QTransformsPlaceLocalTransformsInTheirParentsSpace()
        {
            var root = New("Root");
            // The root sits at x = 10 and is turned 90° about y, so local +z points along world
            // +x.
            root.transform.SetPositionAndRotation(new Vector3(10, 0, 0), Quaternion.Euler(0, 90, 0));
            var points = Add<SpawnPoints>(root);
            points.LocalTransforms = new[] { new QTransform(new Vector3(0, 0, 2), Quaternion.identity) };
            // Local (0, 0, 2) lands at 10 + 2 = 12 on x. The 1e-4 allows for float rounding of the
            // rotation.
            Assert.True(Vector3.Distance(new Vector3(12, 0, 0), points[0].WorldPosition) < 1e-4f);

            var camera = Add<ToolCameraEffects>(New("Camera", root));
            camera.AnimationEffects = new QTransform(new Vector3(0, 1, 1), Quaternion.Euler(0, 0, 30));
            // Local (0, 1, 1) turns into (1, 1, 0), plus the root's 10 on x. The rotation is the
            // parent's 90° about y followed by the local 30° about z.
            Assert.True(Vector3.Distance(new Vector3(11, 1, 0), camera.transform.position) < 1e-4f);
            Assert.True(Quaternion.Angle(Quaternion.Euler(0, 90, 30), camera.transform.rotation) < 0.01f);
        }

        [Fact]
        public void AMaterialFadesInFullyAfterItsDelayAndDuration()
        {
            var fading = New("Fading");
            var renderer = Add<MeshRenderer>(fading);
            // Alpha starts at 0, so an alpha of 1 shows the fade-in finished.
            var material = new Material((Shader)null) { color = new Color(1, 1, 1, 0) };
            renderer.sharedMaterial = material;
            Add<MaterialFadeIn>(fading, "m_renderers", new Renderer[] { renderer });
            fading.SetActive(true);
            RunFrames(18); // 0.3 s: past the delay of 0.1 s and the duration of 0.1 s
            Assert.Equal(1f, renderer.material.color.a);
            // Both are destroyed, because renderer.material gives an instance of its own apart
            // from the shared material.
            Object.DestroyImmediate(renderer.material);
            Object.DestroyImmediate(material);
        }

        [Fact]
        public void PaintGradientRowsTakeTheirSlicesOfTheColors()
        {
            // Each width takes the next colors as a row. Width 2 gives red, blue. Width 1 gives
            // green, repeated to fill the widest row of 2. The result is 2 rows of 2 pixels.
            var gradient = new PaintGradient2d { Colors = new[] { Color.red, Color.blue, Color.green }, Widths = new[] { 2, 1 } };
            // Null goes in and the filled array comes back through the ref.
            Color[] pixels = null;
            Assert.Equal(new Vector2I(2, 2), gradient.GetPixels(ref pixels));
            Assert.Equal(new[] { Color.red, Color.blue, Color.green, Color.green }, pixels);
        }

        [Fact]
        public void TheCooldownHudShowsAfterAHuntUntilANewOneCanStart()
        {
            // The hunt lasts 1 s and the cooldown 2 s.
            var hunt = Add<CogHunt>(New("Hunt"), "m_duration", 1f, "m_cooldownDuration", 2f);
            var hud = New("Hud");
            var message = New("Message", hud);
            message.SetActive(false);
            var timer = Add<TextMeshProUGUI>(New("Timer", hud));
            Add<HudCogHuntCooldown>(hud, "m_cooldownMessage", message, "m_cooldownField", timer.gameObject, "m_cooldownTimer", timer);
            hunt.gameObject.SetActive(true);
            hud.SetActive(true);
            Assert.True(hunt.TryStart()); // never started: its start time is GameTime.MinValue
            // 65 frames is about 1.08 s at 60 frames a second: the hunt is over and the cooldown
            // is running.
            RunFrames(65);
            Assert.True(message.activeSelf);
            Assert.Equal("0:01", timer.text);
            Assert.False(hunt.TryStart());
            // That makes 185 frames in all, about 3.08 s, which is past the 1 s hunt and the 2 s
            // cooldown together.
            RunFrames(120);
            Assert.False(message.activeSelf);
            Assert.True(hunt.TryStart());
        }

        [Fact]
        public void PathStatsMeasureTheCalculationInRealTime()
        {
            // The global stats may hold paths from other tests, so only the difference is checked.
            var before = NavMeshGlobalStats.Stats;
            var stats = new NavMeshMovementsStats();
            stats.PathStarted(5f);
            // The 30 ms sleep passes in real time. The 5000 ms upper bound leaves room for a slow
            // machine.
            Thread.Sleep(30);
            stats.PathStopped(NavMeshPathStatus.PathComplete);
            Assert.InRange(stats.PathCalculationMs, 30, 5000);
            var added = NavMeshGlobalStats.Stats - before;
            // The one completed path adds one success and exactly its own duration to the global
            // totals.
            Assert.Equal((1, stats.PathCalculationMs), (added.SuccessfulPaths, added.TotalCalculationDurationMs));
        }

        [Fact]
        public void GridModulesTakeTheCellsOfTheirRotatedBoundsInTheContainer()
        {
            var grid = Add<GridContainer>(New("Grid"));
            var module = Add<GridModule>(New("Module", grid.gameObject), "SizeX", 2, "SizeY", 2, "SizeZ", 4);
            module.transform.localPosition = new Vector3(1, 0, 3); // cell (2, 0, 6), turned a quarter: 4 long in x, 2 back in z
            module.transform.localRotation = Quaternion.Euler(0, 90, 0);
            grid.gameObject.SetActive(true);
            // Turned 90°, the 2×2×4 module spans 4 cells on x and 2 on z: x from 2 to 6, z from 4
            // to 6, y from 0 to 2.
            Assert.Equal(new BoundsI(new Vector3I(2, 0, 4), new Vector3I(6, 2, 6)), module.Bounds);
            bool Empty(int x, int y, int z) => grid.IsAreaEmpty(new Vector3I(x, y, z), Vector3I.One);
            // The maximum is exclusive: (2,0,4) and (5,1,5) are inside, while (6,0,4) and (2,0,3)
            // are just outside.
            Assert.Equal(new[] { false, false, true, true }, new[] { Empty(2, 0, 4), Empty(5, 1, 5), Empty(6, 0, 4), Empty(2, 0, 3) });
        }

        [Fact]
        public void HelpCommandsNameThePageAndSectionThePlayerHasVisited()
        {
            // '?' is the command, the page comes before '#', and the section comes after it.
            Assert.True(Help.TryParseCommand("?Drillship#Engines", out char command, out StringSpan pageAndSection));
            Help.SplitPageId(pageAndSection, out StringSpan page, out StringSpan section);
            Assert.Equal(('?', "Drillship", "Engines"), (command, page.ToString(), section.ToString()));
            var help = Add<PlayerHelp>(New("Player"));
            // A page given as a StringSpan is later matched by the plain string.
            Assert.True(help.SetVisited(page));
            Assert.False(help.SetVisited("Drillship")); // the same characters: already visited
            // Matching uses the whole name, so the prefix "Drill" and the section are not visited.
            Assert.True(help.IsVisited("Drillship") && !help.IsVisited("Drill") && !help.IsVisited(section));
            var data = new PlayerHelp.DataPlayerHelp();
            ((IPersistentBehaviourBase<PlayerHelp.DataPlayerHelp>)help).Save(data);
            // Save writes the visited page once, by name.
            Assert.Equal("Drillship", data.Pages.Single().Name);
        }
    }
}
