/*
 * Drives three damage HUD effects for the local player, or for the event source of a parent
 * ICrosshairSourceProvider. These are a full-screen overlay that flashes on damage and fades, a
 * pulsing low-health overlay, and directional hit markers rotated relative to the view direction.
 * LateUpdate re-binds to the current player, subscribing to its DamageIndicatorEvent, then fades
 * markers and overlays. Each damage event, scaled by max HP, adds overlay alpha and claims a
 * marker slot in a pool capped at m_maxDirectionCount that reuses faded slots.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class DamageIndicatorHud : MonoBehaviour
{
    [Header("Damage overlay")]
    [SerializeField, NotNull, FormerlySerializedAs("m_overlay")] private Image m_damageOverlay;

    [SerializeField] private float m_minDamageAlpha = 0.3f;

    /// <summary>
    /// Fraction of max HP at which a hit reaches full alpha. Smaller hits scale down toward
    /// m_minDamageAlpha.
    /// </summary>
    [SerializeField] private float m_fullDamage = 0.25f;

    [SerializeField, FormerlySerializedAs("m_overlayFadeLength")] private float m_damageOverlayFadeLength = 1f;

    [Header("Low health overlay")]
    [SerializeField, NotNull] private Image m_lowHealthOverlay;

    [SerializeField, Range(0, 1), Tooltip("Health level under which is the overlay active")] private float m_lowHealthThreshold = 0.25f;

    [SerializeField] private float m_lowHealthOverlayFadeLength = 1f;

    [SerializeField, Range(0, 1), Tooltip("Minimum pulse alpha")] private float m_lowHealthMinAlpha = 0.6f;

    [SerializeField, Range(0, 1), Tooltip("Maximum pulse alpha")] private float m_lowHealthMaxAlpha = 1f;

    [Header("Direction indicators")]
    [SerializeField, NotNull] private RectTransform m_directionContainer;

    [SerializeField, NotNull] private Image m_directionTemplate;

    [SerializeField] private int m_maxDirectionCount = 16;

    [SerializeField] private float m_directionFadeLength = 2f;

    /// <summary>
    /// Marker pool where an Amount of 0 marks a free slot. It grows once from empty to
    /// m_maxDirectionCount and is not shrunk.
    /// </summary>
    private Info[] m_hits = EmptyArray<Info>.Value;

    private GameObject m_player;
    private Health m_health;
    private bool m_pulseUp;

    private ICrosshairSourceProvider m_source;

    private void Awake()
    {
        m_source = GetComponentInParent<ICrosshairSourceProvider>();
    }

    private void OnDisable()
    {
        // Passing null unsubscribes from the bound player, so no handler stays attached while
        // disabled.
        UpdatePlayer(null);
    }

    private void LateUpdate()
    {
        UpdatePlayer(m_source != null ? m_source.EventSource : Player.Local);

        if (m_player != null)
        {
            float viewAngle = GetAngle(m_source != null ? m_source.ViewDirection : m_player.transform.forward);

            for (var i = 0; i < m_hits.Length; i++)
            {
                UpdateIndicator(viewAngle, ref m_hits[i]);
            }
        }

        AddAlpha(m_damageOverlay, -Time.deltaTime / m_damageOverlayFadeLength);

        if (m_health != null && m_health.Level < m_lowHealthThreshold)
        {
            // Hysteresis: rising continues until alpha reaches the maximum, and falling continues
            // until it drops to the minimum. With the defaults this pulses between 0.6 and 1.
            m_pulseUp = m_pulseUp ? m_lowHealthOverlay.color.a < m_lowHealthMaxAlpha : m_lowHealthOverlay.color.a <= m_lowHealthMinAlpha;
        }
        else
        {
            m_pulseUp = false;
        }

        // Here m_lowHealthOverlayFadeLength is multiplied as an alpha-per-second rate. Outside low
        // health, m_pulseUp is false and the overlay fades out.
        AddAlpha(m_lowHealthOverlay, (m_pulseUp ? 1 : -1) * m_lowHealthOverlayFadeLength * Time.deltaTime);
    }

    private void UpdatePlayer(GameObject newPlayer)
    {
        if (m_player != newPlayer)
        {
            if (m_player != null)
            {
                m_player.Unsubscribe<DamageIndicatorEvent>(OnDamageIndicator);
            }

            m_player = newPlayer;
            // Health is cleared and looked up again, so MaxHP and Level always come from the newly
            // bound player.
            m_health = null;

            if (m_player != null)
            {
                m_player.Subscribe<DamageIndicatorEvent>(OnDamageIndicator);
                m_health = m_player.TryGetComponentSafe<Health>();
            }
        }
    }

    private void OnDamageIndicator(DamageIndicatorEvent obj)
    {
        if (obj.Damage > 0 && !DevSettings.Instance.DisableDamageOverlay)
        {
            // Without a Health component, damage is treated as already normalized against a max HP
            // of 1.
            float maxHp = m_health != null ? m_health.MaxHP : 1;

            AddDamage(obj.Damage / maxHp, obj.WorldDir);
        }
    }

    private void UpdateIndicator(float viewAngle, ref Info info)
    {
        if (info.Amount > 0)
        {
            if (info.Indicator == null)
            {
                info.Indicator = Instantiate(m_directionTemplate, m_directionContainer);
            }

            // Amount falls linearly to zero over m_directionFadeLength seconds. At zero the marker
            // is hidden but kept for reuse.
            info.Amount = Mathf.Clamp01(info.Amount - Time.deltaTime / m_directionFadeLength);
            info.Indicator.gameObject.SetActive(info.Amount > 0);

            if (info.Amount > 0)
            {
                SetAlpha(info.Indicator, info.Amount);
                // Hit angle minus view angle, so the marker points toward the hit relative to the
                // facing direction.
                info.Indicator.rectTransform.localEulerAngles = new Vector3(0, 0, info.Angle - viewAngle);
            }
        }
    }

    private void AddDamage(float normalizedDamage, Vector3 worldDir)
    {
        // Example with defaults: a hit of 10% of max HP gives Lerp(0.3, 1, 0.4) = 0.58. Any hit of
        // 25% or more gives 1 because Lerp clamps.
        var amount = Mathf.Lerp(m_minDamageAlpha, 1, normalizedDamage / m_fullDamage);
        float angle = GetAngle(worldDir);

        AddHit(amount, angle);
        AddAlpha(m_damageOverlay, amount);
    }

    private void AddHit(float amount, float angle)
    {
        // Takes the first faded slot. If none is free and the pool is below its cap, the pool
        // grows to the cap and the first new slot is used. When every capped slot is active the
        // hit gets no marker, though the overlay still flashes.
        var index = Array.FindIndex(m_hits, s => s.Amount <= 0);

        if (index < 0 && m_hits.Length < m_maxDirectionCount)
        {
            index = m_hits.Length;
            Array.Resize(ref m_hits, m_maxDirectionCount);
        }

        if (index >= 0)
        {
            m_hits[index].Amount = amount;
            m_hits[index].Angle = angle;
        }
    }

    private float GetAngle(Vector3 worldDir)
    {
        // Projects onto the horizontal XZ plane, with a purely vertical or zero direction falling
        // back to straight ahead instead of normalizing a zero vector. The result is a signed
        // angle in -180..180 degrees from +Z.
        Vector2 dir = worldDir.x == 0 && worldDir.z == 0 ? Vector2.up : new Vector2(worldDir.x, worldDir.z).normalized;
        return Vector2.SignedAngle(Vector2.up, dir);
    }

    private float AddAlpha(Image image, float addAmount)
    {
        Color color = image.color;
        color.a = Mathf.Clamp01(color.a + addAmount);
        image.color = color;

        return color.a;
    }

    private void SetAlpha(Image image, float alpha)
    {
        Color color = image.color;
        color.a = Mathf.Clamp01(alpha);
        image.color = color;
    }

    /// <summary>
    /// Play-mode test buttons that feed AddDamage directly with normalized damage and a direction.
    /// </summary>
    [Button(ButtonFlags.Play)]
    private void AddMax()
    {
        AddDamage(1, Vector3.forward);
    }

    [Button(ButtonFlags.Play)]
    private void AddHalf()
    {
        AddDamage(0.5f, Vector3.forward);
    }

    [Button(ButtonFlags.Play)]
    private void AddLow()
    {
        AddDamage(0.05f, Vector3.forward);
    }

    [Button(ButtonFlags.Play)]
    private void AddRandom()
    {
        AddDamage(UnityEngine.Random.value, UnityEngine.Random.onUnitSphere);
    }

    private struct Info
    {
        public float Amount;
        public float Angle;
        public Image Indicator;
    }
}
