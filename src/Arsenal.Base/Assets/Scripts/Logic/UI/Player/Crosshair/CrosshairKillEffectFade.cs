/*
 * Flashes a kill icon on the crosshair and may play a kill sound when the watched source reports a
 * kill. Source is the parent crosshair provider's event source, or the local player when there is
 * no provider, and the subscription is refreshed every frame to follow it. A kill sets the icon
 * sprite and restarts the timer. Update then holds full alpha for the stay duration and fades it
 * linearly to zero over the fade duration, scaled by the maximum alpha.
 */
using UnityEngine;
using UnityEngine.UI;

public class CrosshairKillEffectFade : MonoBehaviour
{
    [NotNull]
    [SerializeField]
    private Image m_image = default;

    [SerializeField]
    private float m_maxAlpha = 1;

    [SerializeField]
    private float m_stayDuration = 0.2f;

    [SerializeField]
    private float m_fadeDuration = 0.4f;

    [NotNull]
    [SerializeField]
    private MaskableGraphic[] m_graphics = EmptyArray<MaskableGraphic>.Value;

    [SerializeField]
    [Tooltip("Optional audio source to play kill 2d audio effects")]
    private AudioSource m_audioSource = default;

    [SerializeField]
    [Tooltip("Default kill definition, when empty no kill effect is played")]
    private UiKillDefinition m_default = default;

    private EventCachedSubscriber<TargetKillEvent> m_targetHit;
    private float m_alpha;
    private float m_time;
    private ICrosshairSourceProvider m_source;

    public GameObject Source => m_source == null ? Player.Local : m_source.EventSource;

    private void Awake()
    {
        m_targetHit = new EventCachedSubscriber<TargetKillEvent>(OnTargetKill);
        m_source = GetComponentInParent<ICrosshairSourceProvider>();
    }

    private void OnEnable()
    {
        m_targetHit.Subscribe(Source);
    }

    private void OnDisable()
    {
        m_targetHit.Unsubscribe();
    }

    private void Update()
    {
        m_targetHit.UpdateSubscription(Source);

        // Alpha zero means idle. OnTargetKill sets a tiny positive value to start the cycle, and
        // updates stop once the fade reaches zero.
        if (m_alpha > 0)
        {
            if (m_time < m_stayDuration)
            {
                m_alpha = 1;
            }
            else
            {
                // With stay 0.2 and fade 0.4, time 0.4 gives 1 - 0.2/0.4 = 0.5, and from time 0.6
                // on the value clamps to 0.
                m_alpha = Mathf.Max(1f - ((m_time - m_stayDuration) / m_fadeDuration), 0);
            }

            foreach (MaskableGraphic i in m_graphics)
            {
                Color c = i.color;
                c.a = m_alpha * m_maxAlpha;
                i.color = c;
            }
            m_time += Time.deltaTime;
        }
    }

    private void OnTargetKill(TargetKillEvent data)
    {
        UiKillDefinition killEffect = data.Effect != null ? data.Effect : m_default;
        if (killEffect != null)
        {
            if (data.Distance > killEffect.IconMinDistance && killEffect.Sprite != null)
            {
                m_time = 0;
                m_alpha = 0.00001f;
                m_image.overrideSprite = killEffect.Sprite;
            }

            if (data.Distance > killEffect.AudioMinDistance && m_audioSource != null 
                && !m_audioSource.isPlaying && killEffect.Clips != null && killEffect.Clips.Length != 0)
            {
                m_audioSource.clip = killEffect.Clips.RandomItem();
                m_audioSource.Play();
            }
        }
    }
}
