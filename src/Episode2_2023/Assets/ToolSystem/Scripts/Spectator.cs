/*
 * A free-flying camera that takes over from the Player behaviour while it is enabled and hands
 * control back when it is disabled. Update reads movement, look, speed and sprint input only while
 * SpectatorInput reports input, but damping runs every frame, so the camera glides to a stop.
 * Location slot actions either save the current pose or jump to a saved one, and all slots persist
 * together in spectator.json under the persistent data path. Waypoints are appended to a path that
 * is rewritten to spectatorPath.json on each add, and the static LoadPath reads that file back.
 * Teleport actions move the player, or on the server every entry in Player.Players, to the camera
 * pose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Networking;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;

public class Spectator : MonoBehaviour
{
    /// <summary>
    /// Base speed, changed multiplicatively by speed input and clamped to MinSpeed..MaxSpeed; the
    /// per-frame boosted copy of it also caps the velocity length.
    /// </summary>
    public float Speed = 25f;
    /// <summary>
    /// Each unit of speed input multiplies Speed by this factor: input 1 turns 25 into 37.5, and
    /// input -1 turns it into about 16.7.
    /// </summary>
    public float SpeedChangeFactor = 1.5f;
    public float MinSpeed = 0.01f;
    public float MaxSpeed = 1000f;
    /// <summary>
    /// Velocity is multiplied by this once per frame, whatever the frame time.
    /// </summary>
    public float Damping = 0.8f;
    /// <summary>
    /// Sprint input 1 with Boost 4 makes this frame's speed 1 + 4 = 5 times Speed.
    /// </summary>
    public float Boost = 4f;
    [SerializeField] private PlayerMouseLook m_mouseLook = new();

    public MonoBehaviour Player;
    public InputComponent SpectatorInput;
    [NotNull, SerializeField] private InputActionReference m_toggleOff;
    [NotNull, SerializeField, Tooltip("Action for resetting spectator to player position")] private InputActionReference m_reset;
    [NotNull, SerializeField, Tooltip("Action for teleporting player to spectator position")] private InputActionReference m_teleportPlayer;
    [NotNull, SerializeField, Tooltip("Action for teleporting all active players to host's spectator position.")] private InputActionReference m_teleportAllPlayers;
    [NotNull, SerializeField] private InputActionReference m_move;
    [SerializeField] private InputActionReference m_moveUpDown;
    [SerializeField] private InputActionReference m_moveUp;
    [SerializeField] private InputActionReference m_moveDown;
    [NotNull, SerializeField] private InputActionReference m_look;
    [NotNull, SerializeField] private InputActionReference m_sprint;
    [NotNull, SerializeField] private InputActionReference m_speed;
    [NotNull, SerializeField, Tooltip("Modifier action, when pressed location slots are written")] private InputActionReference m_writeModifier;
    [NotNull, SerializeField, Tooltip("Add waypoint action, when write modifier is active, path will be cleared")] private InputActionReference m_addWaypoint;
    [NotNull, SerializeField] private InputActionReference[] m_locationSlots;

    /// <summary>
    /// Saved poses indexed like m_locationSlots; HandleWaypointsInput resizes this array to that
    /// count before any index is used.
    /// </summary>
    private QTransform[] m_slots = new QTransform[10];
    /// <summary>
    /// Only the add path writes this list to disk; clearing it changes the list in memory only.
    /// </summary>
    private List<QTransform> m_path = new();

    private Vector3 m_velocity;

    void Start()
    {
        LoadSlots();
    }

    /// <summary>
    /// Handing control to the spectator stops the player behaviour from reacting to the same input.
    /// </summary>
    void OnEnable()
    {
        if (Player != null)
        {
            Player.enabled = false;
        }
    }

    void OnDisable()
    {
        if (Player != null)
        {
            Player.enabled = true;
        }
    }

    /// <summary>
    /// Writes every slot again, not just this one, so the file always mirrors the whole array.
    /// </summary>
    private void SaveSlot(int index)
    {
        m_slots[index] = new QTransform(transform);
        SaveSlots();
    }

    private void LoadSlot(int index)
    {
        // Cleared so leftover momentum does not carry the camera away from the loaded pose.
        m_velocity = Vector3.zero;
        QTransform qtransform = m_slots[index];
        // A default quaternion is not a valid rotation, so a slot that was never saved falls back
        // to identity.
        if (qtransform.Orientation == default)
        {
            qtransform.Orientation = Quaternion.identity;
        }
        qtransform.AssignTo(transform);
    }

    private void SaveSlots()
    {
        // JsonUtility cannot serialize a bare array as the top-level value, hence the wrapper
        // object.
        var json = JsonUtility.ToJson(new SerializableArray<QTransform>(m_slots));
        File.WriteAllText(Path.Combine(Application.persistentDataPath, "spectator.json"), json);
    }

    private void LoadSlots()
    {
        var path = Path.Combine(Application.persistentDataPath, "spectator.json");
        // Without a saved file the slots keep their defaults.
        if (!File.Exists(path))
            return;

        var serializedArray = JsonUtility.FromJson<SerializableArray<QTransform>>(File.ReadAllText(path));
        // Copies at most the current slot count: extra saved entries are dropped, and if fewer are
        // saved the remaining slots stay as they were.
        Array.Copy(serializedArray.Data, m_slots, Math.Min(serializedArray.Data.Length, m_slots.Length));
    }

    public static void SavePath(List<QTransform> path)
    {
        var json = JsonUtility.ToJson(new SerializableArray<QTransform>(path.ToArray()));
        File.WriteAllText(Path.Combine(Application.persistentDataPath, "spectatorPath.json"), json);
    }

    public static QTransform[] LoadPath()
    {
        var path = Path.Combine(Application.persistentDataPath, "spectatorPath.json");

        if (File.Exists(path))
        {
            return JsonUtility.FromJson<SerializableArray<QTransform>>(File.ReadAllText(path)).Data;
        }

        // Returns a shared empty array instead of null when nothing has been saved.
        return EmptyArray<QTransform>.Value;
    }

    public void Update()
    {
        // Local copy taken before Speed is updated below, so a speed change applies from the next
        // frame, and the sprint boost never accumulates into Speed.
        var speed = Speed;
        Vector3 delta = Vector3.zero;

        if (SpectatorInput != null && SpectatorInput.HasInput)
        {
            HandleWaypointsInput();

            if (m_toggleOff.action.triggered)
            {
                // Deactivating runs OnDisable, which re-enables Player; the rest of this Update
                // still finishes.
                gameObject.SetActive(false);
            }

            if (Player != null && m_teleportPlayer.action.triggered)
            {
                Player.transform.SetPositionAndRotation(transform.position, transform.rotation);
            }

            if (Player != null && m_teleportAllPlayers.action.triggered)
            {
                // Only the server moves every player, and this branch also needs Player to be set.
                if (NetworkServer.active)
                {
                    foreach (var player in global::Player.Players)
                    {
                        player.transform.SetPositionAndRotation(transform.position, transform.rotation);
                    }
                }
            }

            if (Player != null && m_reset.action.triggered)
            {
                // Moves the camera two units above the player and keeps its current rotation.
                transform.transform.position = Player.transform.position + Vector3.up * 2f;
            }

            var move = m_move.action.ReadValue<Vector2>();
            var look = m_look.action.ReadValue<Vector2>();
            // The optional axis and the up and down buttons are summed, and a reference that is
            // not set adds zero.
            var upDown = m_moveUpDown != null ? m_moveUpDown.action.ReadValue<float>() : 0f;
            upDown += m_moveUp != null ? m_moveUp.action.ReadValue<float>() : 0f;
            upDown -= m_moveDown != null ? m_moveDown.action.ReadValue<float>() : 0f;
            var speedTarget = m_speed.action.ReadValue<float>();
            var sprintTarget = m_sprint.action.ReadValue<float>();


            // Example: Speed 25, factor 1.5, speed input 2 gives 25 × 2.25 = 56.25, then it is
            // clamped.
            Speed = MathUtil.Clamp(Speed * (float)Math.Pow(SpeedChangeFactor, speedTarget), MinSpeed, MaxSpeed);
            m_mouseLook.LookRotation(look.x, look.y, transform);
            speed *= 1 + Boost * sprintTarget;

            // Input is mapped into the camera's local axes, so forward follows the pitched look
            // direction.
            delta = transform.TransformVector(new Vector3(move.x, upDown, move.y));
        }

        m_velocity *= Damping;
        // With speed 25 and full forward input, velocity grows 6.25, 11.25, 15.25, and so on; the
        // limit of 6.25 / (1 − 0.8) = 31.25 is never reached because the clamp stops it at 25.
        m_velocity += delta * speed * 0.25f;
        m_velocity = Vector3.ClampMagnitude(m_velocity, speed);
        transform.transform.position += m_velocity * Time.deltaTime;
    }

    private void HandleWaypointsInput()
    {
        // Keeps slot storage in step with the configured actions, so the index i below is always
        // valid.
        if (m_locationSlots.Length != m_slots.Length)
        {
            Array.Resize(ref m_slots, m_locationSlots.Length);
        }

        // Slot shortcuts
        bool writeSlots = m_writeModifier.action.IsPerformed();
        // With the write modifier held, a slot action saves; without it, the same action loads.
        for (int i = 0; i < m_locationSlots.Length; i++)
        {
            if (m_locationSlots[i].action.triggered)
            {
                if (writeSlots)
                {
                    SaveSlot(i);
                }
                else
                {
                    LoadSlot(i);
                }
            }
        }

        // Path
        if (m_addWaypoint.action.triggered)
        {
            if (writeSlots)
            {
                // With the modifier held, the path is cleared only in memory, and the next added
                // waypoint overwrites the file with a one-point path.
                m_path.Clear();
            }
            else
            {
                m_path.Add(new QTransform(transform));
                SavePath(m_path);
            }
        }
    }
}
