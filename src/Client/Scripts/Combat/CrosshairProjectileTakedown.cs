/*
 * Shows a short crosshair marker when a projectile-destroyed event arrives from the crosshair's
 * source object. The marker stays fully visible for a moment, then fades out. Awake builds a
 * cached event subscriber and looks for an optional source provider in the parents. OnEnable and
 * OnDisable attach and detach the subscriber. Each Update points the subscription at the current
 * source before animating the graphics' alpha. The event handler restarts the timer, swaps the
 * sprite and may play a random clip.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class CrosshairProjectileTakedown : MonoBehaviour
{
    [NotNull, SerializeField] Image m_image = null;
    [SerializeField] float m_maxAlpha = 1f;
    [SerializeField] float m_stayDuration = 0.2f;
    [SerializeField] float m_fadeDuration = 0.4f;
    [NotNull, SerializeField] MaskableGraphic[] m_graphics = EmptyArray<MaskableGraphic>.Value;
    [SerializeField, Tooltip("Optional audio source to play kill 2d audio effects")]
    AudioSource m_audioSource = null;
    [NotNull, SerializeField, Tooltip("Definition for destroyed projectile effect")]
    UiKillDefinition m_effect = null;

    /// <summary>
    /// With no provider among the parents, the crosshair follows the local player.
    /// </summary>
    public GameObject Source {
        get {
            return m_source == null
                ? Player.Local
                : m_source.EventSource;
        }
    }

    EventCachedSubscriber<ProjectileDestroyedEvent> m_targetHit;

    float m_alpha;
    float m_time;

    ICrosshairSourceProvider m_source;

    void Awake()
    {
        m_targetHit = new EventCachedSubscriber<ProjectileDestroyedEvent>(OnProjectileDestroyed);
        m_source = GetComponentInParent<ICrosshairSourceProvider>();
    }

    void OnEnable()
    {
        m_targetHit.Subscribe(Source);
    }

    void OnDisable()
    {
        m_targetHit.Unsubscribe();
    }

    void Update()
    {
        // Re-targets the subscription every frame, so it follows a change of source (such as a
        // different local player) without re-enabling.
        m_targetHit.UpdateSubscription(Source);

        // m_alpha of zero means idle. The handler sets a tiny positive value to start the
        // animation. Once the fade clamps to zero, the graphics get alpha 0 this frame and the
        // animation stops on the next one.
        if (m_alpha > 0f) {
            if (m_time < m_stayDuration) {
                // Replaces the tiny start value with full visibility for the whole stay period.
                m_alpha = 1f;
            } else {
                // Example with stay 0.2 and fade 0.4: at m_time 0.4 alpha is 1 - 0.2 / 0.4 = 0.5,
                // and from m_time 0.6 on it clamps to 0.
                m_alpha = Mathf.Max(1f - (m_time - m_stayDuration) / m_fadeDuration, 0f);
            }

            foreach (var graphic in m_graphics) {
                var color = graphic.color;
                color.a = m_alpha * m_maxAlpha;
                graphic.color = color;
            }

            m_time += Time.deltaTime;
        }
    }

    void OnProjectileDestroyed(ProjectileDestroyedEvent data)
    {
        if (m_effect != null) {
            m_time = 0f;
            // Nonzero only so that Update's gate opens. Update then raises it to 1, because m_time
            // 0 is within the stay period.
            m_alpha = 0.00001f;
            m_image.overrideSprite = m_effect.Sprite;

            // Doesn't start a new clip while one is still playing, so rapid kills don't cut the
            // current sound off.
            if (m_audioSource != null && !m_audioSource.isPlaying && m_effect.Clips != null && m_effect.Clips.Length > 0) {
                m_audioSource.clip = m_effect.Clips.RandomItem();
                m_audioSource.Play();
            }
        }
    }
}
