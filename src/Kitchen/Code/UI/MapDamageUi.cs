using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Flashes a damage overlay in proportion to hull lost, briefly shows the icon and name of a
/// destroyed module, and shows the death UI once the train's hull reaches zero.
/// </summary>
public class MapDamageUi : MonoBehaviour
{
    // The UI containers for when the train is completley dead
    [NotNull]
    [SerializeField]
    private GameObject[] m_deathUi = EmptyArray<GameObject>.Value;

    // The least opaque that the damage overlay will be after the damage
    [SerializeField]
    private float m_minDamageAlpha = 0.3f;

    // The amount of damage that needs to be done to fully display the damage overlay
    [SerializeField]
    private float m_fullDamage = 0.25f;

    // The length in seconds that it takes for the overlay to fade immediately
    [SerializeField]
    private float m_overlayFadeLength = 1f;

    // The UI overlay that's displayed after taking damage
    [NotNull]
    [SerializeField]
    private Image m_overlay;

    // The UI container shown when a module is destroyed
    [NotNull]
    [SerializeField]
    private GameObject m_moduleDestroyedRoot;

    // The image displaying the destroyed module's icon
    [NotNull]
    [SerializeField]
    private Image m_moduleDestroyedIcon;

    // The text displaying the destroyed module's name
    [NotNull]
    [SerializeField]
    private TextMeshProUGUI m_moduleDestroyedName;

    // The time in seconds for how long to display for the module destroyed UI
    [SerializeField]
    private float m_moduleDestroyFadeTime = 2f;

    private UiContext m_context;
    private TrainRuntime m_train;

    private void Awake()
    {
        m_context = GetComponentInParent<UiContext>();
    }

    private void OnEnable()
    {
        // Death UI always starts hidden on enable; LateUpdate shows it again while the hull is
        // zero.
        foreach (GameObject item in m_deathUi)
        {
            item.SetActive(false);
        }

        m_moduleDestroyedRoot.SetActive(false);

        // Resolved on every enable, so re-enabling under a different context follows the new
        // train.
        m_train = m_context.Context != null ? m_context.Context.GetComponentInParent<TrainRuntime>() : null;
        if (m_train != null)
        {
            m_train.gameObject.Subscribe<HealthChangedEvent>(OnHealthChanged);
            m_train.gameObject.Subscribe<ModuleDestroyedEvent>(OnModuleDestroyed);
        }
    }

    private void OnDisable()
    {
        if (m_train != null)
        {
            m_train.gameObject.Unsubscribe<HealthChangedEvent>(OnHealthChanged);
            m_train.gameObject.Unsubscribe<ModuleDestroyedEvent>(OnModuleDestroyed);
            // Cleared so OnDisable never unsubscribes twice and the next enable looks the train up
            // again.
            m_train = null;
        }
    }

    private void LateUpdate()
    {
        if (m_train != null && m_train.Hull == 0)
        {
            foreach (GameObject item in m_deathUi)
            {
                if (!item.activeSelf)
                {
                    item.SetActive(true);
                }
            }
        }

        // Fade the overlay out over time
        AddAlpha(m_overlay, -Time.deltaTime / m_overlayFadeLength);
    }

    private void OnModuleDestroyed(ModuleDestroyedEvent eventArgs)
    {
        ItemDefinition itemDefinition = eventArgs.Module.Item;
        m_moduleDestroyedIcon.overrideSprite = itemDefinition != null ? itemDefinition.Icon : null;
        m_moduleDestroyedName.text = itemDefinition != null ? itemDefinition.Name : string.Empty;

        m_moduleDestroyedRoot.SetActive(true);
        // Restarts the hide timer, so a second destroyed module still gets the full display time.
        StopAllCoroutines();
        StartCoroutine(DestroyedModuleFade());
    }

    private System.Collections.IEnumerator DestroyedModuleFade()
    {
        yield return new WaitForSeconds(m_moduleDestroyFadeTime);
        m_moduleDestroyedRoot.SetActive(false);
    }

    private void OnHealthChanged(HealthChangedEvent obj)
    {
        // Only operate when we took damage not healed
        if (obj.ChangeHP < 0.0f)
        {
            // Without a train, ChangeHP is treated as already normalized.
            float trainMaxHp = m_train != null ? m_train.MaxHp : 1.0f;
            AddDamage(-obj.ChangeHP / trainMaxHp);
        }
    }

    private void AddDamage(float normalizedDamage)
    {
        // Mathf.Lerp clamps its t, so any hit of m_fullDamage or more gives full alpha. With 200
        // max HP, a 25 HP hit is 0.125, so t is 0.5 and alpha 0.65.
        float alpha = Mathf.Lerp(m_minDamageAlpha, 1.0f, normalizedDamage / m_fullDamage);
        AddAlpha(m_overlay, alpha);
    }

    private float AddAlpha(Image image, float addAmount)
    {
        Color color = image.color;
        // Damage adds to the current alpha rather than replacing it, so quick hits stack up to
        // full opacity.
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
}
