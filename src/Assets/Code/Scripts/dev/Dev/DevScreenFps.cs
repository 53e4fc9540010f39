/*
 * Draws a developer overlay of frame rate and render statistics, both in the editor and in play.
 * Enabling the component shows its container and starts eight profiler recorders. Disabling it
 * hides the container and disposes them, so the two callbacks must stay paired. Each Update reads
 * a frame delta for the chosen mode and period and refreshes the FPS text every frame. It
 * refreshes the render stats at most every quarter second, then handles the O and P keys, which
 * cycle the mode and the period.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using Unity.Profiling;
using TMPro;
using System;

[ExecuteInEditMode]
public class DevScreenFps : MonoBehaviour {
  /// <summary>
  /// Indexed by (int)Mode, so the order must match the Mode enum: Avg, Med, Min, Max.
  /// </summary>
  private static readonly string[] m_modeNames = new[] { "AVG", "MED", "MIN", "MAX" };
  /// <summary>
  /// Periods in seconds that the P key steps through, wrapping from 3 back to 0.1.
  /// </summary>
  private static readonly float[] m_periods = new[] { 0.1f, 0.2f, 0.5f, 1f, 2f, 3f };

  [NotNull][SerializeField] private GameObject m_container;
  [NotNull][SerializeField] private TMP_Text m_fpsText;
  [NotNull][SerializeField] private TMP_Text m_statsText;
  [SerializeField] private Mode m_mode;
  [SerializeField] private float m_period = 1f;
  private ProfilerRecorder m_setPassCallsRecorder;
  private ProfilerRecorder m_batchesRecorder;
  private ProfilerRecorder m_drawCallsRecorder;
  private ProfilerRecorder m_trianglesRecorder;
  private ProfilerRecorder m_verticesRecorder;
  private ProfilerRecorder m_skinsRecorder;
  private ProfilerRecorder m_cpuTime;
  private ProfilerRecorder m_gpuTime;
  /// <summary>
  /// Starts at MinValue so the first Update always passes the quarter-second check and fills the
  /// stats text.
  /// </summary>
  private double m_lastUpdate = double.MinValue;

  // callbacks

  private void OnEnable() {
    m_container.SetActive(true);
    m_setPassCallsRecorder = ProfilerRecorder.StartNew(ProfilerCategory.Render, "SetPass Calls Count");
    m_batchesRecorder = ProfilerRecorder.StartNew(ProfilerCategory.Render, "Batches Count");
    m_drawCallsRecorder = ProfilerRecorder.StartNew(ProfilerCategory.Render, "Draw Calls Count");
    m_trianglesRecorder = ProfilerRecorder.StartNew(ProfilerCategory.Render, "Triangles Count");
    m_verticesRecorder = ProfilerRecorder.StartNew(ProfilerCategory.Render, "Vertices Count");
    m_skinsRecorder = ProfilerRecorder.StartNew(ProfilerCategory.Render, "Visible Skinned Meshes Count");
    m_cpuTime = ProfilerRecorder.StartNew(ProfilerCategory.Render, "CPU Main Thread Frame Time");
    m_gpuTime = ProfilerRecorder.StartNew(ProfilerCategory.Render, "GPU Frame Time");
  }

  private void OnDisable() {
    m_container.SetActive(false);
    m_setPassCallsRecorder.Dispose();
    m_batchesRecorder.Dispose();
    m_drawCallsRecorder.Dispose();
    m_trianglesRecorder.Dispose();
    m_verticesRecorder.Dispose();
    m_skinsRecorder.Dispose();
    m_cpuTime.Dispose();
    m_gpuTime.Dispose();
  }

  private void Update() {
      var delta = GetDelta();
      // A zero delta gives 0 FPS instead of dividing by zero.
      var fps = delta == 0 ? 0 : 1 / delta;
      // A recorder that isn't valid reports 0 instead of reading LastValue.
      var passCalls = m_setPassCallsRecorder.Valid ? (int)m_setPassCallsRecorder.LastValue : 0;
      var batches = m_batchesRecorder.Valid ? (int)m_batchesRecorder.LastValue : 0;
      var drawCalls = m_drawCallsRecorder.Valid ? (int)m_drawCallsRecorder.LastValue : 0;
      var tris = m_trianglesRecorder.Valid ? (int)m_trianglesRecorder.LastValue : 0;
      var verts = m_verticesRecorder.Valid ? (int)m_verticesRecorder.LastValue : 0;
      var skins = m_skinsRecorder.Valid ? (int)m_skinsRecorder.LastValue : 0;
      // Profiler time counters are in nanoseconds, so dividing by 1e6 gives milliseconds.
      var cpuTime = m_cpuTime.Valid ? m_cpuTime.LastValue / 1e6 : 0;
      var gpuTime = m_gpuTime.Valid ? m_gpuTime.LastValue / 1e6 : 0;
    m_fpsText.SetTextFormat("{0} over {1:0.0}s [O][P]\r\n{2:000000} FPS\r\n{3:0000.0} ms",
      m_modeNames[(int)m_mode],
      m_period,
      fps,
      delta * 1000d);
    var now = Time.unscaledTimeAsDouble;
    // Uses unscaled time so the quarter-second refresh isn't slowed or frozen by Time.timeScale.
    if (now >= m_lastUpdate + 0.25) {
      m_lastUpdate = now;
        m_statsText.SetTextFormat(
        "{0:000000} passes\r\n" +
        "{1:000000} batches\r\n" +
        "{2:000000} draw calls\r\n" +
        "{3:0000.0} triangles\r\n" +
        "{4:000000} skins\r\n" +
        "{5:0000.0} ms on CPU\r\n" +
        "{6:0000.0} ms on GPU",
        passCalls,
        batches,
        drawCalls,
        Format.MultiplesSimple(tris),
        skins,
        cpuTime,
        gpuTime,
        new System.Text.SimpleNumberFormat(1, 0, ' ', ""));
    }
    var keyboard = Keyboard.current;
    if (keyboard.oKey.wasPressedThisFrame) {
      // Cycles Avg, Med, Min, Max and back to Avg; for Max, (3 + 1) % 4 = 0.
      m_mode = (Mode)(((int)m_mode + 1) % 4);
    }
    if (keyboard.pKey.wasPressedThisFrame) {
      // IndexOf returns -1 for a period not in the list, so an inspector value like 0.7 steps to
      // index 0 (0.1s); from 3s, index 6 % 6 = 0 also wraps to 0.1s.
      var index = Array.IndexOf(m_periods, m_period) + 1;
      m_period = m_periods[index % m_periods.Length];
    }
  }

  private double GetDelta() {
    // Min and Max take the ends of the sorted deltas over the period (fractions 0 and 1), and Med
    // takes the middle (0.5); any other mode, including Avg, uses the average.
    switch (m_mode) {
      case Mode.Min: return Fps.GetSortedDelta(0, m_period);
      case Mode.Max: return Fps.GetSortedDelta(1, m_period);
      case Mode.Med: return Fps.GetSortedDelta(0.5f, m_period);
      default:       return Fps.GetAverage(m_period);
    }
  }

  // nested
  public enum Mode {
    Avg,
    Med,
    Min,
    Max
  }
}
