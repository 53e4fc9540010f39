/*
 * Lets the owner cycle an explosive's fuse delay through m_delays with alt-fire, shows the choice
 * on a text mesh and sends the chosen index by command so the handler's copy matches. Each
 * projectile spawned by m_receiver gets a ProjectileTriggerTimer set to the current delay. A delay
 * of 0 is shown as "∞" and the format string is localized.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;

public class ExplosiveInput : NetworkBehaviour, ILocalizable
{
    [UnityEngine.SerializeField]
    [LocalizedStringFormat("weapons.explosives.delayForamt", "Delay format for explosives, 0 - delay in seconds")]
    private LocalizedString m_delayFormat = "{0}s";
    [UnityEngine.SerializeField]
    [NotNull]
    private WeaponReceiverProjectile m_receiver;
    [SerializeField]
    private float[] m_delays = {0f, 2f, 5f, 8f};
    [SerializeField]
    [NotNull]
    private TextMeshPro m_delayText;

    /// <summary>
    /// 5 is in the default list; a start value missing from m_delays makes IndexOf return -1, so
    /// the first press picks index 0.
    /// </summary>
    private float m_delay =  5;

    private static readonly CommandCall<ExplosiveInput, byte> m_cmdSetDelay = new CommandCall<ExplosiveInput, byte>((comp, data) => comp.OnCmdSetDelay(data));

    private Action<GameObject> m_onSpawn;

    public ExplosiveInput()
    {
        // Cached so that OnEnable and OnDisable add and remove the same delegate instance without
        // allocating a new one each time.
        m_onSpawn = OnProjectileSpawn;
    }

    private void Awake()
    {
        this.Localize();
    }

    private void OnEnable()
    {
        m_receiver.ProjectileSpawned += m_onSpawn;
        UpdateDelay();
    }

    private void OnDisable()
    {
        m_receiver.ProjectileSpawned -= m_onSpawn;
    }

    private void Update()
    {
        if (m_receiver.Weapon.IsLocallyActive && m_receiver.Weapon.HasFireInput && m_receiver.Weapon.Input.AltFire.triggered)
        {
            // With {0, 2, 5, 8} and a delay of 5, the index goes from 2 to 3 and picks 8; from 8
            // it becomes 4, and 4 % 4 picks 0.
            var index = Array.IndexOf(m_delays, m_delay);
            index += 1;
            m_delay = m_delays[index % m_delays.Length];
            UpdateDelay();
            
            // Sends the index before wrapping, such as 4; the handler applies the same modulo, so
            // both sides pick one entry as long as their arrays match. Indexes above 255 wrap in
            // the byte cast.
            m_cmdSetDelay.CallCommand(this, (byte)index);
        }
    }

    private void UpdateDelay()
    {
        if (m_delay == 0)
            m_delayText.SetTextValue("∞");
        else
            m_delayText.SetTextFormat(m_delayFormat, m_delay);
    }

    private void OnCmdSetDelay(byte delayIndex)
    {
        // Only the value changes here; the text is not refreshed.
        m_delay = m_delays[delayIndex % m_delays.Length];
    }

    private void OnProjectileSpawn(GameObject projectile)
    {
        if (projectile.TryGetComponentSafe(out ProjectileTriggerTimer timer))
        {
            // Setting both values makes the timer count down the full new delay.
            timer.Delay = m_delay;
            timer.RemainingTime = m_delay;
        }
    }

    void ILocalizable.Localize(LocalizationProcessor handler)
    {
        handler.Process(ref m_delayFormat);
    }
}
