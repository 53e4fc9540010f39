/*
 * Runs a free-flying photo camera around the local player, with the distance limited unless dev
 * mode is on. It controls time scale in singleplayer, with pause, stepping and speed presets, and
 * saves rendered screenshots to a Screenshots folder under persistent data. Time scale eases from
 * 1 to the chosen value during the first half second after enabling. The file also defines
 * PaintUndoState, a value snapshot compared by pattern index, serialized pattern and segment list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Networking;

public struct PaintUndoState: IEquatable<PaintUndoState>
{
    public int PatternIndex;
    public int DecalIndex;
    public string SerializedPattern;
    public List<DataPaintSegment> SegmentsPaint;

    /// <summary>
    /// Compares pattern index, pattern string (ordinal) and segments element by element, and
    /// returns false as soon as any differs.
    /// </summary>
    public bool Equals(PaintUndoState other)
    {
        if (PatternIndex == other.PatternIndex && string.Equals(SerializedPattern, other.SerializedPattern, StringComparison.Ordinal) &&
            SegmentsPaint.Count == other.SegmentsPaint.Count)
        {
            for (int i = 0; i < SegmentsPaint.Count; i++)
            {
                if (!SegmentsPaint[i].Equals(other.SegmentsPaint[i]))
                    return false;
            }

            return true;
        }

        return false;
    }

    public override bool Equals(object obj)
    {
        return obj is PaintUndoState && Equals((PaintUndoState)obj);
    }

    /// <summary>
    /// The hash mixes only PatternIndex and SerializedPattern. Both are compared in Equals, so
    /// equal states hash alike.
    /// </summary>
    public override int GetHashCode()
    {
        return ((unchecked(2136658902 * -1521134295) + PatternIndex.GetHashCode()) * -1521134295) +
               EqualityComparer<string>.Default.GetHashCode(SerializedPattern);
    }
}

public class PhotoModeController : MonoBehaviour
{
    [NotNull]
    [SerializeField]
    private InputComponent m_input = null;

    [NotNull]
    [SerializeField]
    private InputComponent m_uiInput = null;

    [Header("Global input")]
    [SerializeField]
    private InputActionReference m_photoMode = null;

    [NotNull]
    [SerializeField]
    private InputActionReference m_settings = null;

    [NotNull]
    [SerializeField]
    private InputActionReference m_exit = null;

    [Header("Free look input")]
    [NotNull]
    [SerializeField]
    private InputActionReference m_takeScreenshot = null;

    [NotNull]
    [SerializeField]
    [Tooltip("Action for resetting camera to player position")]
    private InputActionReference m_reset = null;

    [NotNull]
    [SerializeField]
    private InputActionReference m_move = null;

    [SerializeField]
    private InputActionReference m_moveUpDown = null;

    [SerializeField]
    private InputActionReference m_moveUp = null;

    [SerializeField]
    private InputActionReference m_moveDown = null;

    [NotNull]
    [SerializeField]
    private InputActionReference m_look = null;

    [NotNull]
    [SerializeField]
    private InputActionReference m_sprint = null;

    [NotNull]
    [SerializeField]
    private InputActionReference m_speedUp = null;

    [NotNull]
    [SerializeField]
    private InputActionReference m_speedDown = null;

    [NotNull]
    [SerializeField]
    private InputActionReference m_stepTime = null;

    [NotNull]
    [SerializeField]
    private InputActionReference m_freezeTime = null;

    [NotNull]
    [SerializeField]
    private InputActionReference m_quarterTime = null;

    [NotNull]
    [SerializeField]
    private InputActionReference m_halfTime = null;

    [NotNull]
    [SerializeField]
    private InputActionReference m_normalTime = null;

    [SerializeField]
    private InputActionReference m_fasterTime = null;

    [SerializeField]
    private InputActionReference m_slowerTime = null;

    [SerializeField]
    private PlayerMouseLook m_mouseLook = new PlayerMouseLook();

    [Header("Movement")]
    public float Speed = 25.0f;

    public float SpeedChangeFactor = 1.5f;
    public float MinSpeed = 0.01f;
    public float MaxSpeed = 1000;
    public float Damping = 0.8f;
    public float Boost = 4;
    public bool DetectCollisions = true;
    /// <summary>
    /// Maximum distance from the local player. A value of zero or below turns the limit off.
    /// </summary>
    public float MaxDistance = 200;

    [Header("Misc")]
    [NotNull]
    [SerializeField]
    private GameObject m_ui = null;

    [NotNull]
    [SerializeField]
    private GameObject m_maxDistanceInfo = null;

    [NotNull]
    [SerializeField]
    private AudioSource m_screenshotAudio = null;

    [NotNull]
    [SerializeField]
    private CharacterController m_controller = null;

    [NotNull]
    [SerializeField]
    private Camera m_photoCamera = null;

    [NotNull]
    [SerializeField]
    private ZoneDetector m_detector = null;

    private Vector3 m_velocity;

    /// <summary>
    /// Real time at enable, the start of the half-second blend in CalculateEffectiveTimeScale.
    /// </summary>
    private double m_enableTime;

    /// <summary>
    /// Requested scale. Time.timeScale receives it through EffectiveTimeScale only in singleplayer.
    /// </summary>
    public float TimeScale { get; set; }

    public TextureExportFormat Format { get; set; }

    /// <summary>
    /// Screenshot resolution selector interpreted by GetResolution.
    /// </summary>
    public int SuperSize { get; set; } = 1;

    /// <summary>
    /// Exposes Format as its integer enum value for callers that work with ints.
    /// </summary>
    public int FormatInt
    {
        get => (int)Format;
        set => Format = (TextureExportFormat)value;
    }

    public bool IsDistanceLimited => !DevMode.Enabled && MaxDistance > 0;

    public float EffectiveTimeScale
    {
        get => CalculateEffectiveTimeScale();
        // The setter stores the requested value, while the getter returns the blended one.
        set => TimeScale = value;
    }

    public bool IsSingleplayer => GetIsSingleplayer();

    private void Awake()
    {
        // Starts 2 units above the local player, facing the player's way.
        if (Player.Local != null)
        {
            ResetCamera();
            transform.rotation = Player.Local.transform.rotation;
        }
    }

    private void OnEnable()
    {
        // Enabling requests a pause, and the blend in CalculateEffectiveTimeScale slows time to
        // it.
        TimeScale = 0;
        m_enableTime = Time.realtimeSinceStartupAsDouble;
        if ((transform.position - Player.Local.transform.position).sqrMagnitude > MaxDistance * MaxDistance)
            ResetCamera();
    }

    private void OnDisable()
    {
        // Leaving photo mode always restores normal time.
        Time.timeScale = 1;
    }

    private void Update()
    {
        // A server with remote clients forces time scale 1. When no server is active, time scale
        // is left untouched.
        if (IsSingleplayer)
            Time.timeScale = EffectiveTimeScale;
        else if (NetworkServer.active)
            Time.timeScale = 1;

        m_controller.enabled = DetectCollisions && !DevMode.Enabled;
        // Zones are refreshed only while time is frozen.
        if (Time.timeScale == 0)
            m_detector.RefreshZones();

        if (m_input.HasInput)
            HandleInput();

        if (m_input.HasInput || m_uiInput.HasInput)
            HandleGlobalInput();

        if (IsDistanceLimited)
        {
            var offset = transform.position - Player.Local.transform.position;
            // The warning shows from 1 unit inside the limit, for example beyond 199 for
            // MaxDistance 200. Past the limit itself, the camera is reset.
            m_maxDistanceInfo.gameObject.SetActive(offset.sqrMagnitude > (MaxDistance - 1).Square());
            if (offset.sqrMagnitude > MaxDistance * MaxDistance)
            {
                ResetCamera();
                return;
            }
        }
        else
            m_maxDistanceInfo.gameObject.SetActive(false);
    }

    /// <summary>
    /// Linear blend from 1 to TimeScale over 0.5 seconds of real time since enable, clamped by Lerp
    /// afterwards. Example: with TimeScale 0, after 0.25 seconds the result is 0.5. Not in
    /// singleplayer, it returns 1.
    /// </summary>
    private float CalculateEffectiveTimeScale()
    {
        if (IsSingleplayer)
        {
            var t = Time.realtimeSinceStartupAsDouble - m_enableTime;
            return Mathf.Lerp(1, TimeScale, (float)t / 0.5f);
        }
        else
            return 1;
    }

    /// <summary>
    /// True only for an active server whose every non-null connection is local. A client or an
    /// offline game returns false.
    /// </summary>
    private bool GetIsSingleplayer()
    {
        if (NetworkServer.active)
        {
            foreach (var connection in NetworkServer.connections)
            {
                if (connection != null && !connection.isLocal)
                    return false;
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Proceed game by set number of frames
    /// Run in unpaused game
    /// </summary>
    public void Step(int frameCount)
    {
        Step(frameCount, 1);
    }

    public void MicroStep(float frameCount)
    {
        Step(1, frameCount);
    }

    /// <summary>
    /// Cancels any running step and its pending reset to 0. It then runs frameCount frames at
    /// timeScale and pauses again.
    /// </summary>
    public void Step(int frameCount, float timeScale)
    {
        StopAllCoroutines();
        StartCoroutine(TimeStepCoroutine(frameCount, timeScale));
    }

    /// <summary>
    /// Each yield waits one rendered frame, so the count is frames, not seconds.
    /// </summary>
    private IEnumerator TimeStepCoroutine(int frameCount, float timeScale)
    {
        TimeScale = timeScale;
        for (int i = 0; i < frameCount; i++)
            yield return null;
        TimeScale = 0;
    }

    public void SetCameraPosition(Vector3 pos)
    {
        transform.position = pos;
        // Toggling the CharacterController after the teleport makes it continue from the new
        // position.
        if (m_controller.enabled)
        {
            m_controller.enabled = false;
            m_controller.enabled = true;
        }
    }

    public void ResetCamera()
    {
        SetCameraPosition(Player.Local.transform.position + Vector3.up * 2);
    }

    public void SetFormatPNG()
    {
        Format = TextureExportFormat.PNG;
    }

    public void SetFormatTGA()
    {
        Format = TextureExportFormat.TGA;
    }

    public void SetFormatJPG()
    {
        Format = TextureExportFormat.JPG;
    }

    public void SetFormatEXR()
    {
        Format = TextureExportFormat.EXR;
    }

    private void HandleGlobalInput()
    {
        if (m_photoMode != null)
        {
            if (m_photoMode.action.triggered)
                gameObject.SetActive(false);
        }

        // The settings action toggles the UI panel.
        if (m_settings.action.triggered)
            m_ui.gameObject.SetActive(!m_ui.gameObject.activeSelf);

        // Exit closes the UI panel first, and only a second press leaves photo mode.
        if (m_exit.action.triggered)
        {
            if (m_ui.gameObject.activeSelf)
                m_ui.gameObject.SetActive(false);
            else
                gameObject.SetActive(false);
        }
    }

    private void HandleInput()
    {
        // One frame at 0.2 scale.
        if (m_stepTime.action.triggered)
            Step(1, 0.2f);

        // Holding the freeze action runs time at normal speed, and releasing pauses again.
        if (m_freezeTime.action.WasPressedThisFrame())
            TimeScale = 1;

        if (m_freezeTime.action.WasReleasedThisFrame())
            TimeScale = 0;

        if (m_quarterTime.action.triggered)
            TimeScale = 0.25f;

        if (m_halfTime.action.triggered)
            TimeScale = 0.5f;

        if (m_normalTime.action.triggered)
            TimeScale = 1f;

        // Steps up the ladder 0, 0.25, 0.5, 1. Example: 0.3 becomes 0.5. At 1 or above, nothing
        // changes.
        if (m_fasterTime != null && m_fasterTime.action.triggered)
        {
            if (TimeScale < 0.25f)
                TimeScale = 0.25f;
            else if (TimeScale < 0.50f)
                TimeScale = 0.5f;
            else if (TimeScale < 1.0f)
                TimeScale = 1f;
        }

        // Steps down the ladder. Example: 1 becomes 0.5, and 0.25 becomes 0.
        if (m_slowerTime != null && m_slowerTime.action.triggered)
        {
            if (TimeScale > 0.5f)
                TimeScale = 0.5f;
            else if (TimeScale > 0.25f)
                TimeScale = 0.25f;
            else if (TimeScale > 0)
                TimeScale = 0f;
        }

        if (m_reset.action.triggered && Player.Local != null)
            ResetCamera();

        if (m_takeScreenshot.action.triggered)
            TakeScreenshot();

        var move = m_move.action.ReadValue<Vector2>();

        var look = m_look.action.ReadValue<Vector2>();

        // Vertical input sums the optional axis and up/down buttons, and missing actions count as
        // 0.
        float up = m_moveUpDown != null ? m_moveUpDown.action.ReadValue<float>() : 0;
        up += m_moveUp != null ? m_moveUp.action.ReadValue<float>() : 0;
        up -= m_moveDown != null ? m_moveDown.action.ReadValue<float>() : 0;

        float speedChane = 0;
        speedChane += m_speedUp != null && m_speedUp.action.triggered ? 1 : 0;
        speedChane -= m_speedDown != null && m_speedDown.action.triggered ? 1 : 0;

        var boost = m_sprint.action.ReadValue<float>();

        // Each press multiplies or divides by SpeedChangeFactor. Example: 25 becomes 37.5 on speed
        // up, clamped to [MinSpeed, MaxSpeed].
        Speed = MathUtil.Clamp(Speed * Mathf.Pow(SpeedChangeFactor, speedChane), MinSpeed, MaxSpeed);

        m_mouseLook.LookRotation(look.x, look.y, transform);

        // Movement is local to the camera's orientation, with up on the Y axis.
        var worldDirection = transform.TransformVector(new Vector3(move.x, up, move.y));
        // Damping and the quarter-speed push are applied once per Update, and the result is capped
        // at maxVelocity. Example: Speed 25, Boost 4 and full sprint give a 125 cap.
        var maxVelocity = Speed * (1 + Boost * boost);
        m_velocity *= Damping;
        m_velocity += worldDirection * (maxVelocity * 0.25f);
        m_velocity = Vector3.ClampMagnitude(m_velocity, maxVelocity);

        // Unscaled time keeps the camera moving while the game is paused.
        var delta = m_velocity * Time.unscaledDeltaTime;

        if (IsDistanceLimited)
        {
            var offset = transform.position - Player.Local.transform.position;
            // Clamps the resulting offset to half a unit inside the limit, for example 199.5 for
            // MaxDistance 200. Delta is then recomputed from that position.
            offset = Vector3.ClampMagnitude(offset + delta, MaxDistance - 0.5f);
            delta = Player.Local.transform.position + offset - transform.position;
        }

        if (m_controller.enabled)
            m_controller.Move(delta);
        else
            transform.position += delta;
    }

    public void OpenScreenshotDir()
    {
        var directory = Path.Combine(Application.persistentDataPath, "Screenshots");
        if (!Directory.Exists(directory))
            Directory.CreateDirectory(directory);

        Application.OpenURL("file://" + directory);
    }

    public void TakeScreenshot()
    {
        m_screenshotAudio.Stop();
        m_screenshotAudio.Play();

        var directory = Path.Combine(Application.persistentDataPath, "Screenshots");
        // The file name is the local time to a tenth of a second plus the lowercase format name as
        // extension.
        var name = DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss.f") + "." + Format.ToString().ToLowerInvariant();
        var path = Path.Combine(directory, name);

        if (!Directory.Exists(directory))
            Directory.CreateDirectory(directory);

        var resolution = GetResolution(m_photoCamera.pixelWidth, m_photoCamera.pixelHeight, SuperSize);

        // EXR gets an HDR render target, and every other format gets LDR.
        var rt = new RenderTexture(resolution.x, resolution.y, 32,
            Format == TextureExportFormat.EXR
                ? UnityEngine.Experimental.Rendering.DefaultFormat.HDR
                : UnityEngine.Experimental.Rendering.DefaultFormat.LDR);

        var previousTexture = m_photoCamera.targetTexture;
        byte[] data;
        try
        {
            // The camera renders once into the temporary target, then the data is read with
            // Format. The finally block restores the previous target and destroys the texture even
            // if rendering or reading throws.
            m_photoCamera.targetTexture = rt;
            m_photoCamera.Render();
            m_photoCamera.targetTexture = null;
            data = rt.GetData(true, Format);
        }
        finally
        {
            m_photoCamera.targetTexture = previousTexture;
            DestroyImmediate(rt, true);
        }

        File.WriteAllBytes(path, data);
    }

    /// <summary>
    /// Maps 0 to the camera's current size, 1 to 1920x1080, 2 to 3840x2160 and 3 to 7680x4320. Any
    /// other value falls back to the camera's size.
    /// </summary>
    private static Vector2Int GetResolution(int currentWidth, int currentHeight, int superSize)
    {
        switch (superSize)
        {
            case 0:
                return new Vector2Int(currentWidth, currentHeight);
            case 1:
                return new Vector2Int(1920, 1080);
            case 2:
                return new Vector2Int(3840, 2160);
            case 3:
                return new Vector2Int(3840 * 2, 2160 * 2);
        }

        return new Vector2Int(currentWidth, currentHeight);
    }
}
