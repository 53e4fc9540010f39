/*
 * Shows progress windows while a timed kit tool, such as a healing kit, is in use: one when the
 * local player uses it on himself, one when he uses it on someone else, and one when someone else
 * uses it on him. For the local user, progress comes from the cooldown trigger's elapsed time over
 * its delay. The server records the other player being treated and sends that player's client an
 * RPC to start or stop the received window. The client then advances that window on its own.
 * ShowProgress hides all three windows before showing one, so only one is ever visible.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Networking;

public class WeaponKitProgress : WeaponEventReceiver, ILocalizable
{
#pragma warning disable 0169, 0414
    [NotNull]
    [SerializeField]
    [Tooltip("Progress when kit is being used on local player by himself")]
    private ProgressWindowUi m_progressTemplateSelf = null;

    [NotNull]
    [SerializeField]
    [Tooltip("Progress when kit is being used on other player by local player")]
    private ProgressWindowUi m_progressTemplateOther = null;

    [NotNull]
    [SerializeField]
    [Tooltip("Progress when kit is being used on local player by other player")]
    private ProgressWindowUi m_progressTemplateReceived = null;
#pragma warning restore 0169, 0414

    [SerializeField]
    private LocalizedString m_selfText = LocalizedString.Null;

    [SerializeField]
    private LocalizedString m_otherText = LocalizedString.Null;

    [SerializeField]
    private LocalizedString m_receivedText = LocalizedString.Null;

    private ProgressWindowHelper m_progressSelf;
    private ProgressWindowHelper m_progressOther;
    private ProgressWindowHelper m_progressReceived;

    /// <summary>
    /// Null when the weapon's trigger is not a WeaponTriggerCooldown; the local progress branch
    /// checks for this.
    /// </summary>
    private WeaponTriggerCooldown m_trigger;
    /// <summary>
    /// Server side: the identity of the other player currently being treated, or null when there is
    /// none.
    /// </summary>
    private NetworkIdentity m_target;
    /// <summary>
    /// Set on the receiving client by the RPC from the server.
    /// </summary>
    private bool m_localPlayerGettingHealed;

    protected override void Awake()
    {
        base.Awake();

        // make it support tools that have charging or hold charge mode only
        m_trigger = Weapon.Trigger as WeaponTriggerCooldown;

        LocalizationManager.Localize(this);
    }

    protected override void OnDisable()
    {
        m_progressSelf.Hide();
        m_progressOther.Hide();
        m_progressReceived.Hide();

        base.OnDisable();
    }

    private void OnDestroy()
    {
        m_progressSelf.Destroy();
        m_progressOther.Destroy();
        m_progressReceived.Destroy();
    }

    private void Update()
    {
        if (Weapon.IsLocallyActive)
        {
            if (Weapon.Trigger.IsAttacking && m_trigger != null)
            {
                // For example, ElapsedTime 1.5 and Delay 3 give 0.5; the clamp holds the value at
                // 1 once the delay has passed.
                float progress = Mathf.Clamp01(m_trigger.ElapsedTime / m_trigger.Delay);
                m_progressSelf.Progress = progress;
                m_progressOther.Progress = progress;
            }
            else
            {
                m_progressSelf.Hide();
                m_progressOther.Hide();
            }
        }
        else if (m_localPlayerGettingHealed)
        {
            // The receiving client has no trigger timing, so it extrapolates: with Delay 2 and
            // 0.02 s frames, each frame adds 0.01, and the window hides after about 100 frames.
            m_progressReceived.Progress += Time.deltaTime / m_trigger.Delay;

            if (m_progressReceived.Progress >= 1f)
            {
                m_progressReceived.Hide();
            }
        }

        // handle it for both clients and server, since when behaviour is disabled, the effect does not run
        if (NetworkServer.active && m_target != null)
        {
            // if target changed while healing, or healing got cancelled for other reasons, turn receiving player's messages off
            if (m_trigger.Target != m_target.gameObject || !m_trigger.IsAttacking)
            {
                // Tells the old target's client to stop; clearing m_target stops this check until
                // a new target is recorded.
                SendHealedByOtherRpc(m_target, false);

                m_target = null;
            }
        }
    }

    /// <summary>
    /// A single static RPC for all instances, which dispatches to OnHealedByOther on the instance
    /// that receives it.
    /// </summary>
    private static readonly RpcCall<WeaponKitProgress, bool> m_healedByOtherRpc = new RpcCall<WeaponKitProgress, bool>((inst, data) => inst.OnHealedByOther(data));

    private void OnHealedByOther(bool isHealed)
    {
        m_localPlayerGettingHealed = isHealed;

        if (isHealed)
        {
            // Passes the weapon's user so the title can name the player doing the healing.
            ShowProgress(ref m_progressReceived, m_progressTemplateReceived, m_receivedText, Weapon.User.gameObject);
        }
        else
        {
            m_progressReceived.Hide();
        }
    }

    protected override void OnEvent(WeaponEventKind eventType, ref AmmoStats stats)
    {
        // since it's processed on local client, action has already been executed and the input is released by this time, so we don't need to check for it

        if (eventType == WeaponEventKind.Attack)
        {
            if (Weapon.IsLocallyActive)
            {
                // A null target or the user himself counts as self-use.
                if (m_trigger.Target == null || m_trigger.Target == Weapon.User.gameObject)
                {
                    ShowProgress(ref m_progressSelf, m_progressTemplateSelf, m_selfText, null);
                }
                else
                {
                    ShowProgress(ref m_progressOther, m_progressTemplateOther, m_otherText, m_trigger.Target);
                }
            }

            if (NetworkServer.active)
            {
                // do both case at once
                if (m_trigger.Target != Weapon.User.gameObject && m_trigger.Target.TryGetComponentSafe(out NetworkIdentity identity))
                {
                    SendHealedByOtherRpc(m_target, false);
                    m_target = identity;
                    SendHealedByOtherRpc(m_target, true);
                }
            }
        }
    }

    private void SendHealedByOtherRpc(NetworkIdentity target, bool isBeingHealed)
    {
        // The message is dropped when the target has no client connection or the connection is not
        // ready.
        if (target && target.connectionToClient != null && target.connectionToClient.isReady)
        {
            m_healedByOtherRpc.CallRpc(this, target.connectionToClient, isBeingHealed);
        }
    }

    private void ShowProgress(ref ProgressWindowHelper helper, ProgressWindowUi template, LocalizedString text, GameObject playerGameObj)
    {
        m_progressSelf.Hide();
        m_progressOther.Hide();
        m_progressReceived.Hide();

        Player player = Player.GetPlayer(playerGameObj);
        helper.Show(template, 0f);

        // A missing localized text falls back to an empty format string, and the name argument is
        // empty when no player is resolved, as in the self case.
        _ = helper.Instance.TitleText.SetTextFormat(text.Text ?? string.Empty, player ? player.Name : string.Empty);
    }

    void ILocalizable.Localize(LocalizationProcessor handler)
    {
        // Rewrites the three strings in place; Awake registers this through LocalizationManager.
        handler.Process(ref m_selfText);
        handler.Process(ref m_otherText);
        handler.Process(ref m_receivedText);
    }
}
