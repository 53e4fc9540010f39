/*
 * Builds one "PlayerDeath" analytics record per player death on the server by pairing the player's
 * DeathEvent with either a PlayerFullDeathEvent or a RespawnEvent. OnDeath works out who or what
 * did the killing and stores it in fields. The first event of a pair also snapshots the active
 * quest names, and the second calls SendEvent, which reads all the stored fields. The
 * m_firstEventDone flag carries the pairing state between handlers, and m_resurrected records
 * whether a full death (false) or a respawn (true) closed the pair. Subscriptions exist only while
 * the component is enabled and the analytics option was on at enable time.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using GameAnalyticsSDK;
using GameAnalyticsSDK.Events;
using JetBrains.Annotations;
using GameAnalyticsSDK.Wrapper;

public class GameAnalyticsDeath : MonoBehaviour
{
    [NotNull] [SerializeField] private GameObjectEvents m_playerEvents;
    [NotNull] [SerializeField] private PlayerQuestManager m_playerQuestManager;

    private EventInstance<PlayerFullDeathEvent> m_fullDeathEvent = null;
    private EventInstance<DeathEvent> m_death = null;
    private EventInstance<RespawnEvent> m_respawn = null;

    private string m_killer;
    private string m_killerType;
    private string m_weapon;
    private string m_corpse;
    private DamageType m_damageType;
    /// <summary>
    /// Captured by the first event of a pair, so the record shows the quests that were active when
    /// the player died; starts as "none".
    /// </summary>
    private string m_questNames = "none";
    private bool m_resurrected;
    /// <summary>
    /// True once one event of a death pair has been seen and its record has not yet been sent.
    /// </summary>
    private bool m_firstEventDone;

    void OnEnable() 
    {
        if (Options.Instance.Analytics)
        {
            m_death = m_playerEvents.GetEvent<DeathEvent>();
            m_death.Subscribe(OnDeath);

            m_fullDeathEvent = m_playerEvents.GetEvent<PlayerFullDeathEvent>();
            m_fullDeathEvent.Subscribe(OnFullDeath);

            m_respawn = m_playerEvents.GetEvent<RespawnEvent>();
            m_respawn.Subscribe(OnRespawn);
            // Resets pairing so that a half-seen pair from an earlier enable cannot trigger an
            // early send.
            m_firstEventDone = false;
        }
    }

    void OnDisable()
    {
        // OnEnable fetches all three instances together, so checking one decides whether to
        // unsubscribe all three.
        if (!m_fullDeathEvent.IsNull)
        {
            m_fullDeathEvent.Unsubscribe(OnFullDeath);
            m_death.Unsubscribe(OnDeath);
            m_respawn.Unsubscribe(OnRespawn);
        }
    }


    private void OnDeath(DeathEvent playerDeath)
    {
        if (NetworkServer.active && Options.Instance.Analytics)
        {
            m_damageType = playerDeath.DamageType;
            // Corpse is the SteamId of the Player on this object, or "none" when there is no
            // Player component here.
            m_corpse = TryGetComponent(out Player player) ? player.SteamId.ToString() : "none";

            // Environmental damage types are checked first, so a death by eruption, lava or water
            // is labelled "Terrain" even when a killer object exists.
            if (m_damageType == DamageType.Eruption || m_damageType == DamageType.Lava || m_damageType == DamageType.Water)
            {
                m_killerType = "Terrain";
                m_killer = playerDeath.KillerName;
                m_weapon = "None";
            }
            else if (playerDeath.Killer.TryGetComponentSafe(out Weapon weapon))
            {
                // The weapon user's root object decides the category, tested in order: a Train
                // root gives "Cogdrill" (the killer is the root's name and the weapon is the
                // user's name), then CogHealth gives "Cog", then Player gives "Player" with the
                // killer's name replaced by "Player", and anything else gives "Weapon".
                if (weapon.User.transform.root.TryGetComponent(out Train train))
                {
                    m_killerType = "Cogdrill";
                    m_killer = weapon.transform.root.name;
                    m_weapon = weapon.User.name;
                }
                else if (weapon.User.transform.root.TryGetComponent(out CogHealth cog))
                {
                    m_killerType = "Cog";
                    m_killer = cog.name;
                    m_weapon = weapon.name;
                }
                else if (weapon.User.transform.root.TryGetComponent(out Player p))
                {
                    m_killerType = "Player";
                    m_killer = "Player";
                    m_weapon = weapon.name;
                }
                else
                {
                    m_killerType = "Weapon";
                    m_killer = weapon.User.name;
                    m_weapon = weapon.name;
                }
            }
            else
            {
                m_killerType = "Else";
                m_killer = playerDeath.KillerName;
                m_weapon = "None";
            }

            // Either event may arrive first. For example, with DeathEvent then
            // PlayerFullDeathEvent, the first sets the flag and captures the quests, and the
            // second sends the record and clears the flag.
            if (m_firstEventDone)
            {
                SendEvent();
                m_firstEventDone = false;
            }
            else
            {
                m_firstEventDone = true;
                m_questNames = GetActiveQuestNames();
            }
        }
    }

    private void OnFullDeath(PlayerFullDeathEvent playerFullDeath)
    {
        if (NetworkServer.active && Options.Instance.Analytics)
        {
            if (m_firstEventDone)
            {
                // A full death closes the pair, so the record is marked as not resurrected.
                m_resurrected = false;
                SendEvent();
                m_firstEventDone = false;
            }
            else
            {
                m_firstEventDone = true;
                m_questNames = GetActiveQuestNames();
            }
        }
    }

    private void OnRespawn(RespawnEvent respawnEvent)
    {
        if (NetworkServer.active && Options.Instance.Analytics)
        {
            // Only a pending half pair is sent here, marked resurrected; for example, DeathEvent
            // then RespawnEvent sends one record with resurrected true. The flag is cleared either
            // way, so a respawn never leaves a pair open.
            if (m_firstEventDone)
            {
                m_resurrected = true;
                SendEvent();
            }
            m_firstEventDone = false;
        }
    }

    private void SendEvent()
    {
        if (GameAnalytics.IsActive)
        {
            using (GameAnalytics.TmpCustomFields.Temporary())
            {
                GameAnalytics.TmpCustomFields.Add("Corpse", m_corpse);
                GameAnalytics.TmpCustomFields.Add("KillerType", m_killerType);
                // Unity appends "(Clone)" to the names of instantiated objects; removing it lets
                // records from separate instances of the same prefab share one name.
                GameAnalytics.TmpCustomFields.Add("Killer", m_killer.Replace("(Clone)", string.Empty));
                GameAnalytics.TmpCustomFields.Add("Weapon", m_weapon.Replace("(Clone)", string.Empty));
                GameAnalytics.TmpCustomFields.Add("DamageType", m_damageType);
                // The position is serialized as a JSON object with x, y and z through JsonUtility.
                GameAnalytics.TmpCustomFields.Add("Position", JsonUtility.ToJson(transform.position));
                GameAnalytics.TmpCustomFields.Add("Quests", m_questNames);
                GameAnalytics.TmpCustomFields.Add("resurrected", m_resurrected);

                GameAnalyticsEventData data = new GameAnalyticsEventData
                {
                    custom_fields = GA_Wrapper.DictionaryToJsonString(GameAnalytics.TmpCustomFields),
                    event_id = "PlayerDeath"
                };
                GameAnalyticsSender.AddData(ref data);
            }
        }
    }

    public string GetActiveQuestNames()
    {
        // Flattens the active quests of every quest state's manager into their names, then passes
        // them to JoinStringOrDefault with ", " and "none".
        return m_playerQuestManager.States.SelectMany(s => s.Manager.ActiveQuests).Select(s => s.Quest.name).JoinStringOrDefault(", ", "none");
    }
}
