/*
 * On the server only, checks every DelayBeforeNotification seconds whether the train is deployed
 * with turrets installed but none open, and if so plays the closed-turrets HUD notification for
 * each connected player. Awake switches the component off on clients and finds the quest runtime
 * whose description matches m_activateTurretQuest. OnEnable starts the check, and each check
 * schedules the next, so the loop stops once the component is disabled.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Sends a notification to all players after a delay when no turrets are open.
/// </summary>
public class TurretsClosedNotification : MonoBehaviour
{
    [NotNull, SerializeField] private TrainRuntime m_trainRuntime;
    [NotNull, SerializeField] private TrainCore m_trainCore;
    [NotNull, SerializeField] private Train m_train;
    [NotNull, SerializeField] private QuestDescription m_activateTurretQuest;
    [NotNull, SerializeField] private HudNotification m_allTurretsClosed;
    [SerializeField] private List<ItemDefinition> m_turretItems = new List<ItemDefinition>();
    [SerializeField]
    private float DelayBeforeNotification = 20f;

    private QuestRuntime m_activateTurretQuestRuntime;
    /// <summary>
    /// A missing quest runtime counts as completed, so the notification is not held back when the
    /// quest is not found.
    /// </summary>
    private bool CompletedActivateTurretQuest => m_activateTurretQuestRuntime == null || m_activateTurretQuestRuntime.IsCompleted;
    [Validate]
    private bool ValidateDelay => DelayBeforeNotification >= 0f;

    // notification rpc
    private static readonly StaticRpcCall<HudNotification> m_rpcNotify = new StaticRpcCall<HudNotification>(data =>
    {
        data.Play();
    });

    private void Awake()
    {
        if (!NetworkServer.active)
        {
            enabled = false;
            return;
        }

        foreach (var instance in QuestManager.Instances)
        {
            foreach (var quest in instance.Quests)
            {
                if (quest.Quest.DescriptionAsset != m_activateTurretQuest) continue;
                m_activateTurretQuestRuntime = quest;
                return;
            }
        }
    }

    public void CheckForNotifying()
    {
        // Returning here without rescheduling ends the repeating check, and OnEnable starts it
        // again.
        if (!isActiveAndEnabled)
            return;
        
        if(
            m_train.State == TrainState.Deploy &&
            CompletedActivateTurretQuest &&
            HasAnyTurretsInstalled() &&
            !HasAnyTurretsOpen())
        {
            foreach (var player in Player.Players)
            {
                if(player.connectionToClient == null)
                    continue;
                
                // The host's local player plays the notification directly, and remote players
                // receive it through the static RPC.
                if (player.isLocalPlayer)
                    m_allTurretsClosed.Play();
                else
                    m_rpcNotify.CallRpc(m_allTurretsClosed, player.connectionToClient);
            }
        }

        this.OnUpdate(DelayBeforeNotification, s => s.CheckForNotifying(), false);
    }

    private bool HasAnyTurretsInstalled()
    {
        // Turrets count as installed when the train's object items hold at least one turret item
        // definition as a key.
        return m_trainRuntime.ObjectItems.ContainsAnyKey(m_turretItems.GetEnumerator());
    }
    
    private bool HasAnyTurretsOpen()
    {
        // A turret counts as open when any deployed module's item is in the turret list.
        foreach (var module in m_trainCore.DeployedModules)
            if (m_turretItems.Contains(module.Module.Item))
                return true;

        return false;
    }
    
    private void OnEnable()
    {
        if (NetworkServer.active)
            CheckForNotifying();
    }
}
