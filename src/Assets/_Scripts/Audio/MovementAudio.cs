/*
 * Picks between an idle loop and a running loop from how far the watched transform moved since the
 * previous frame, optionally adding yaw change, and cross-fades between them on two looping audio
 * sources. Update measures the frame's movement, ShouldRun and ShouldStop compare it with
 * thresholds scaled by unscaled frame time, and StartRunning or StopRunning choose the next state.
 * SwitchState gives each new clip to PlayClip, which swaps the faders so the newest clip is always
 * on m_currentFader while the other fades out. Optional one-shot acceleration and deceleration
 * clips play first, and the m_delay countdown then moves on to the matching loop.
 */
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// Attach to and object that should have different sounds based on its moving or standing still.
/// Will play a looping sound for both options and cross-fade between them when object is moving.
/// </summary>
public class MovementAudio : MonoBehaviour
{
    [NotNull]
    [SerializeField]
    [Tooltip("Object whose movement will define what clip will be played")]
    private Transform m_movingObject;

    [NotNull]
    [SerializeField]
    [Tooltip("Sound clip that will be played on loop when the object is not moving")]
    private AudioClip m_idleClip;

    [NotNull]
    [SerializeField]
    [Tooltip("Sound clip that will be played on loop when the object is moving")]
    private AudioClip m_runningClip;

    /// <summary>
    /// Must stay above m_idleSpeed. For example, with 2 and 1, an object moving at 1.5 units per
    /// second keeps whichever loop is already playing.
    /// </summary>
    [SerializeField] 
    [Tooltip("Speed at which the idle clip should start changing to running")]
    private float m_runningSpeed = 2f;
    
    [SerializeField] 
    [Tooltip("Speed at which the running clip should start changing to idle. Must be lower than Running Speed to provide hysteresis.")]
    private float m_idleSpeed = 1f;
    
    /// <summary>
    /// Compared against the absolute yaw change in one frame, so at 20 and 60 frames per second a
    /// turn above about 0.33 degrees in a frame counts as running.
    /// </summary>
    [SerializeField]
    [Tooltip("Angular speed in degrees per second around Y axis at which the idle clip should start changing to running")]
    private float m_runningAngularSpeed = 20f;

    [SerializeField]
    [Tooltip("Angular speed in degrees per second around Y axis at which the running clip should start changing to idle. Must be lower than Running")]
    private float m_idleAngularSpeed = 5f;

    [SerializeField]
    [FormerlySerializedAs("m_optionalAccelerationClip")]
    [Tooltip("OPTIONAL: Sound clip that will be played once when the object starts moving (if not null)")]
    private AudioClip m_accelerationClip;
    
    [SerializeField]
    [FormerlySerializedAs("m_optionalDecelerationClip")]
    [Tooltip("OPTIONAL: Sound clip that will be played once when the object stops moving (if not null)")]
    private AudioClip m_decelerationClip;
    
    [SerializeField] 
    [Tooltip("Length in seconds of the crossfade interval between two clips")]
    private float m_crossfadeLength = 0.5f;

    [SerializeField]
    [Tooltip("Whether to use angular speed around Y axis to change the sound clips too")]
    private bool m_useAngularSpeed = false;

    [NotNull]
    [SerializeField]
    [FormerlySerializedAs("m_source1")]
    [Tooltip("The audio source that will be used to play the movement clips")]
    private AudioSource m_audioSource;

    [NotNull]
    [SerializeField]
    private AudioSource m_audioSource2;

    private Vector3 m_previousPosition;
    private float m_previousYaw;

    /// <summary>
    /// Makes the first Update after enabling return before measuring or fading, so the state stays
    /// Start for that frame.
    /// </summary>
    private bool m_firstUpdate;

    // Used to handle crossfaduing between clips
    // When switching clips, the current fader becomes the previous 
    // one and we call play to assign it to the free source and crossfade
    private AudioSourceFade m_prevFader;
    private AudioSourceFade m_currentFader;

    /// <summary>
    /// Pending target state and its countdown in seconds; m_delay at zero means nothing is pending.
    /// </summary>
    private MovementAudioState m_delayedState;
    private float m_delay;

    private float m_debugOverride;

    enum MovementAudioState
    {
        Start,
        Idle,
        Running,
        Accelerating,
        Decelerating
    }

    private MovementAudioState m_state;

    [Display]
    private MovementAudioState CurrentAudioState => m_state;

    [Display]
    private float NextStateIn => m_delay;

    [Display]
    private float DebugOverrideActive => m_debugOverride;

    [Button]
    private void DebugChangeState()
    {
        // Holds the forced state for 20 seconds of unscaled time. During that time Update skips
        // movement checks but keeps fading.
        m_debugOverride = 20f;
        if (m_state == MovementAudioState.Start || m_state == MovementAudioState.Accelerating || m_state == MovementAudioState.Running)
            StopRunning();
        else
            StartRunning();
    }

    private void OnEnable()
    {
        // Prepare sources
        m_audioSource.enabled = true;
        m_audioSource.playOnAwake = false;
        // Both sources loop even when a one-shot clip is assigned; the delayed switch fades that
        // clip out just before it would wrap.
        m_audioSource.loop = true;
        m_audioSource.Stop();

        m_audioSource2.enabled = true;
        m_audioSource2.playOnAwake = false;
        m_audioSource2.loop = true;
        m_audioSource2.Stop();

        // Setup faders
        m_currentFader.Source = m_audioSource;
        m_currentFader.DeltaVolume = 0f;

        m_prevFader.Source = m_audioSource2;
        m_prevFader.DeltaVolume = 0f;

        // Reset data
        m_delay = 0f;
        m_firstUpdate = true;

        // Store initial position to find movement
        m_previousPosition = m_movingObject.position;
        m_previousYaw = m_movingObject.rotation.eulerAngles.y;
        m_state = MovementAudioState.Start;
    }

    private void OnDisable()
    {
        m_audioSource.Stop();
        m_audioSource2.Stop();
    }

    private void Update()
    {
        if (m_firstUpdate)
        {
            m_firstUpdate = false;
            return;
        }

        HandleDelayedStateSwitch();

        // Check object's state
        var delta = m_movingObject.position - m_previousPosition;
        // Squared displacement since the last evaluated frame, not divided by time; the thresholds
        // are multiplied by frame time instead, which avoids a square root.
        var deltaMagnitudeSq = delta.sqrMagnitude;

        m_previousPosition = m_movingObject.position;

        // Find angular speed
        float deltaRot = 0f;

        if (m_useAngularSpeed)
        {
            // DeltaAngle wraps the difference, so a yaw going from 359 to 1 degree gives 2, not
            // 358.
            deltaRot = Mathf.Abs(Mathf.DeltaAngle(m_movingObject.rotation.eulerAngles.y, m_previousYaw));
            m_previousYaw = m_movingObject.rotation.eulerAngles.y;
        }

        // ShouldRun is tested first and wins if both tests pass; when neither passes, the current
        // state is kept.
        if (m_debugOverride > 0)
            m_debugOverride -= Time.unscaledDeltaTime;
        else if (ShouldRun(deltaMagnitudeSq, deltaRot))
            StartRunning();
        else if (ShouldStop(deltaMagnitudeSq, deltaRot))
            StopRunning();

        // Update current clip volume
        UpdateVolumes();
    }

    private bool ShouldRun(float deltaDistSq, float deltaRot)
    {
        // Example: 2 units per second over a 0.02 second frame gives 0.04 units, squared 0.0016,
        // so a 0.05 unit move (0.0025 squared) means running.
        if (deltaDistSq > m_runningSpeed * m_runningSpeed * Time.unscaledDeltaTime * Time.unscaledDeltaTime)
            return true;

        if (deltaRot > m_runningAngularSpeed * Time.unscaledDeltaTime)
            return true;

        return false;
    }

    private bool ShouldStop(float deltaDistSq, float deltaRot)
    {
        // Stopping needs both distance and yaw change at or under the idle limits; with angular
        // speed off, deltaRot is 0 and only distance matters.
        if (deltaDistSq > m_idleSpeed * m_idleSpeed * Time.unscaledDeltaTime * Time.unscaledDeltaTime)
            return false;

        if (deltaRot > m_idleAngularSpeed * Time.unscaledDeltaTime)
            return false;

        return true;
    }

    private void StartRunning()
    {
        if (m_state == MovementAudioState.Running || m_state == MovementAudioState.Accelerating)
            return;

        // From Start or mid-deceleration, the running loop fades in directly with no acceleration
        // one-shot.
        if (m_state == MovementAudioState.Start || m_state == MovementAudioState.Decelerating || m_accelerationClip == null)
            SwitchState(MovementAudioState.Running);
        else
            SwitchState(MovementAudioState.Accelerating);
    }

    private void StopRunning()
    {
        if (m_state == MovementAudioState.Idle || m_state == MovementAudioState.Decelerating)
            return;

        if (m_state == MovementAudioState.Start || m_state == MovementAudioState.Accelerating || m_decelerationClip == null)
            SwitchState(MovementAudioState.Idle);
        else
            SwitchState(MovementAudioState.Decelerating);
    }

    private void SwitchState(MovementAudioState newState)
    {
        // Clearing the countdown drops any pending switch, so stopping during acceleration cancels
        // the later move to Running.
        m_delay = 0f;

        switch (newState)
        {
            case MovementAudioState.Idle:
                PlayClip(m_idleClip);
                break;
            case MovementAudioState.Running:
                PlayClip(m_runningClip);
                break;
            case MovementAudioState.Accelerating:
                PlayClip(m_accelerationClip, true);
                // Timed so the crossfade ends 0.05 seconds before the one-shot does: a 2 second
                // clip with a 0.5 second crossfade switches after 1.45 seconds. A shorter clip
                // gives a negative delay, which fires on the next frame.
                SwitchStateLater(MovementAudioState.Running, m_accelerationClip.length - m_crossfadeLength - 0.05f);
                break;
            case MovementAudioState.Decelerating:
                PlayClip(m_decelerationClip, true);
                SwitchStateLater(MovementAudioState.Idle, m_decelerationClip.length - m_crossfadeLength - 0.05f);
                break;
        }

        m_state = newState;
    }

    private void SwitchStateLater(MovementAudioState state, float delay)
    {
        m_delayedState = state;
        m_delay = delay;
    }

    private void HandleDelayedStateSwitch()
    {
        if (m_delay != 0f)
        {
            m_delay -= Time.unscaledDeltaTime;
            if (m_delay <= 0f)
            {
                m_delay = 0f;
                SwitchState(m_delayedState);
            }
        }
    }

    /// <summary>
    /// Assigns the clip to the free source and starts crossfading to it
    /// </summary>
    private void PlayClip(AudioClip clip, bool forceReset = false)
    {
        // Swapping first hands the new clip to the fader that was fading out, while the one
        // holding the last clip starts fading out.
        SwapControllers();

        // Crossfade volume
        // Time to do a crossfade between both sources is (1*crossfadeLength) seconds
        float deltaVolume = 1f / m_crossfadeLength;
        // For example, a 0.5 second crossfade gives a rate of 2 per second, so a full 0 to 1 ramp
        // takes 0.5 seconds.
        m_prevFader.DeltaVolume = -deltaVolume;
        m_currentFader.DeltaVolume = deltaVolume;

        // Assign clip
        m_currentFader.Source.clip = clip;
        // Only one-shot clips restart from the beginning; loop clips keep the source's current
        // playback time.
        if (forceReset)
            m_currentFader.Source.time = 0f;
        
    }

    private void UpdateVolumes()
    {
        // Update the volume for each source based on the fader and set the state accordingly
        m_prevFader.Update(Time.unscaledDeltaTime);
        // Unscaled time keeps fades, like the movement thresholds, independent of Time.timeScale.
        m_currentFader.Update(Time.unscaledDeltaTime);
    }

    private void SwapControllers()
    {
        // The old one becomes the new one
        AudioSourceFade tempFader = m_prevFader;
        m_prevFader = m_currentFader;
        m_currentFader = tempFader;
    }
}
