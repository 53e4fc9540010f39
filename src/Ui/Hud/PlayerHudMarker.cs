/*
 * HUD marker element for a player that shows the player's name, a health and armor bar, a revive
 * countdown while the player can be revived, and the distance from the viewer. OnInitialize finds
 * the Player above the marker's source and caches its Health, Armor and PlayerRespawn, which
 * Update then reads every frame without checking them for null. The marker hides itself for the
 * local player, and while revive is possible it raises the owning behaviour's visibility distance
 * and asks that behaviour to refresh.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityObjectEx = UnityEngine.UnityObjectExtensions;

public class PlayerHudMarker : HudMarkerElement, ILocalizable
{
    [SerializeField]
    [LocalizedStringFormat(".", "-")]
    [Tooltip("0: dying progress, 1: inv dying progress, 2: dying in seconds, 3: seconds to death")]
    private LocalizedString m_dyingFormat = "{3:0} s";
    [SerializeField]
    [LocalizedStringFormat(".", "-")]
    private LocalizedString m_distanceFormat = "{0:0.} m";

    [SerializeField, NotNull] private RectTransform m_rootContainer;
    [SerializeField, NotNull] private TextMeshProUGUI m_text;
    [SerializeField, NotNull] private RectTransform m_barContainer;
    [SerializeField, NotNull] private RectTransform m_dyingContainer;
    [SerializeField] private Slider m_dyingProgress;
    [SerializeField] private Image m_dyingProgressImage;
    [SerializeField] private bool m_dyingProgressInverse;
    [SerializeField] private TextMeshProUGUI m_dyingText;
    [SerializeField] private TextMeshProUGUI m_distanceText;
    [SerializeField, NotNull] private HealthHud m_healthHud;
    [SerializeField, NotNull] private ArmorHud m_armorHud;
    [SerializeField] private float m_healthThreshold = 0.3f;
    [SerializeField] private float m_armorThreshold = 0.3f;
    /// <summary>
    /// Visibility distances pushed to the source behaviour: the first in the normal state, the
    /// second while the player can be revived.
    /// </summary>
    [SerializeField] private float m_viewDistance = 40;
    [SerializeField] private float m_viewDistanceDowned = 600;

    private Player m_player;
    private Health m_health;
    private PlayerRespawn m_respawn;
    private Armor m_armor;
    private HudMarkerBehaviour m_behaviour;
    /// <summary>
    /// Last distance in whole units, so the distance text is reformatted only when it changes.
    /// </summary>
    private int m_lastDistance;

    public override bool IsOnScreen
    {
        // Both the getter and the setter force false for the local player's own marker.
        get => base.IsOnScreen && m_player.GetGameObject() != Player.Local;
        set => base.IsOnScreen = value && m_player.GetGameObject() != Player.Local;
    }

    private void Awake()
    {
        LocalizationManager.Localize(this);
    }

    protected override void OnInitialize()
    {
        m_player = Source.Owner.GetComponentInParent<Player>();
        Source.TryCast(out m_behaviour);
        if (m_player != null)
        {
            // The closures read the fields when called, so assigning them before the
            // TryGetComponent calls below still returns the cached components.
            m_healthHud.Getter = (ref Health health) =>
            {
                health = m_health;
                return true;
            };

            m_armorHud.Getter = (ref Armor armor) =>
            {
                armor = m_armor;
                return true;
            };

            m_player.TryGetComponent(out m_health);
            m_player.TryGetComponent(out m_armor);
            m_player.TryGetComponent(out m_respawn);

            // The name is set once here; Update does not refresh it.
            m_text.text = m_player.Name;
        }
    }

    private void Update()
    {
        if (m_player != null)
        {
            m_rootContainer.gameObject.SetActive(!m_player.isLocalPlayer);
            m_dyingContainer.gameObject.SetActive(m_respawn.CanRevive);
            // Example: with both thresholds at 0.3 the bar shows at health 0.2, or at full health
            // with armor 0.1, but not with armor 0, which fails the armor test;
            // WeaponHealthPreview.Enabled shows it regardless, and a dead player never shows it.
            m_barContainer.gameObject.SetActive(!m_health.IsDead && (WeaponHealthPreview.Enabled || m_health.Level < m_healthThreshold || m_armor.Level > 0f && m_armor.Level < m_armorThreshold));
            if (m_respawn.CanRevive)
            {
                UpdateReviveProgress(m_respawn.DyingProgress, m_respawn.DownedLength);
            }

            float viewDistance = m_respawn.CanRevive ? m_viewDistanceDowned : m_viewDistance;
            // Comparing first means RefreshMarker runs only when the revive state changes the
            // distance, not every frame.
            if (m_behaviour != null && m_behaviour.VisibilityDistance != viewDistance)
            {
                m_behaviour.VisibilityDistance = viewDistance;
                m_behaviour.RefreshMarker();
            }
        }

        // This part runs even without a player, needing only the text element, a source and a
        // viewer.
        if (m_distanceText != null && Source != null && Viewer != null)
        {
            // IsVisible is called only for its position output; its return value is ignored, so a
            // distance is shown even when the source reports not visible.
            Source.IsVisible(Viewer.transform.position, out var position, out _);
            int distance = Mathf.RoundToInt(Vector3.Distance(position, Viewer.transform.position));
            if (m_lastDistance != distance)
            {
                m_lastDistance = distance;
                m_distanceText.SetTextFormat(m_distanceFormat, distance);
            }
        }
    }

    private void UpdateReviveProgress(float dyingProgress, float dyingLength)
    {
        if (m_dyingProgress != null)
        {
            // With m_dyingProgressInverse set, a progress of 0.25 shows as 0.75 on both the slider
            // and the image.
            m_dyingProgress.normalizedValue = m_dyingProgressInverse ? 1f - dyingProgress : dyingProgress;
        }

        if (m_dyingProgressImage != null)
        {
            m_dyingProgressImage.fillAmount = m_dyingProgressInverse ? 1f - dyingProgress : dyingProgress;
        }

        if (m_dyingText != null)
        {
            // Example for the four args: progress 0.25 with a downed length of 20 gives 0.25,
            // 0.75, 5 and 15, so the default format shows 15 s.
            m_dyingText.SetTextFormat(m_dyingFormat, dyingProgress, 1f - dyingProgress, dyingProgress * dyingLength, (1f - dyingProgress) * dyingLength);
        }
    }

    void ILocalizable.Localize(LocalizationProcessor handler)
    {
        handler.Process(ref m_dyingFormat);
        handler.Process(ref m_distanceFormat);
    }
}
