using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.AI;
using Xunit;

namespace Dorvoria.Tests.Rock1
{
    // Collections, text, math and time of the Rock framework, through the game classes that use them.
    [Collection("Engine")]
    public class Rock1Tests : SceneTest
    {
        [Fact]
        public void TrackedInstancesFollowTheEnableOrderThroughALiveReader()
        {
            var instances = BlastWaveSafeZone.Instances;
            int before = instances.Count;
            var zones = new[] { "A", "B", "C" }.Select(name => Add<BlastWaveSafeZone>(New(name))).ToArray();
            foreach (var zone in zones) zone.gameObject.SetActive(true);
            zones[1].enabled = false;
            zones[1].enabled = true;
            Assert.Equal(new[] { zones[0], zones[2], zones[1] }, instances.Skip(before));
            Assert.Same(zones[1], BlastWaveSafeZone.Instance);
            zones[2].enabled = false;
            Assert.Equal(new[] { zones[0], zones[1] }, instances.Skip(before));
        }

        [Fact]
        public void ServerInputHistoryReplaysTheFramesReceivedAcrossTheByteWrap()
        {
            var history = new ServerInputHistory<int>();
            history.Set(254, 1);
            history.Set(1, 3);
            history.Set(1, 9); // frame already received: ignored
            Assert.Equal(2, history.BufferSize);
            var replayed = new List<(byte, int)>();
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
            formatter.NumberDecimalDigits = 1;
            formatter.Multiplier = 100;
            formatter.NumberGroupSeparator = ",";
            var text = new StringBuilder();
            formatter.Format(12.3456f, "+{0} %", text);
            formatter.Format(7f, " [{0,5:00}]", text); // the item's format and alignment override the formatter's digits
            Assert.Equal("+1,234.6 % [  700]", text.ToString());
            Object.DestroyImmediate(formatter);
        }

        [Fact]
        public void QTransformsPlaceLocalTransformsInTheirParentsSpace()
        {
            var root = New("Root");
            root.transform.SetPositionAndRotation(new Vector3(10, 0, 0), Quaternion.Euler(0, 90, 0));
            var points = Add<SpawnPoints>(root);
            points.LocalTransforms = new[] { new QTransform(new Vector3(0, 0, 2), Quaternion.identity) };
            Assert.True(Vector3.Distance(new Vector3(12, 0, 0), points[0].WorldPosition) < 1e-4f);

            var camera = Add<ToolCameraEffects>(New("Camera", root));
            camera.AnimationEffects = new QTransform(new Vector3(0, 1, 1), Quaternion.Euler(0, 0, 30));
            Assert.True(Vector3.Distance(new Vector3(11, 1, 0), camera.transform.position) < 1e-4f);
            Assert.True(Quaternion.Angle(Quaternion.Euler(0, 90, 30), camera.transform.rotation) < 0.01f);
        }

        [Fact]
        public void PaintGradientRowsTakeTheirSlicesOfTheColors()
        {
            var gradient = new PaintGradient2d { Colors = new[] { Color.red, Color.blue, Color.green }, Widths = new[] { 2, 1 } };
            Color[] pixels = null;
            Assert.Equal(new Vector2I(2, 2), gradient.GetPixels(ref pixels));
            Assert.Equal(new[] { Color.red, Color.blue, Color.green, Color.green }, pixels);
        }

        [Fact]
        public void CogHuntEndsAfterItsDurationThenCoolsDown()
        {
            var hunt = Add<CogHunt>(New("Hunt"), "m_duration", 1f, "m_cooldownDuration", 1f);
            hunt.gameObject.SetActive(true);
            Assert.True(hunt.TryStart()); // never started: its start time is GameTime.MinValue
            RunFrames(65);
            Assert.False(CogHunt.IsActive);
            Assert.False(hunt.TryStart());
            RunFrames(60);
            Assert.True(hunt.TryStart());
        }

        [Fact]
        public void PathStatsMeasureTheCalculationInRealTime()
        {
            var before = NavMeshGlobalStats.Stats;
            var stats = new NavMeshMovementsStats();
            stats.PathStarted(5f);
            Thread.Sleep(30);
            stats.PathStopped(NavMeshPathStatus.PathComplete);
            Assert.InRange(stats.PathCalculationMs, 30, 5000);
            var added = NavMeshGlobalStats.Stats - before;
            Assert.Equal((1, stats.PathCalculationMs), (added.SuccessfulPaths, added.TotalCalculationDurationMs));
        }
    }
}
