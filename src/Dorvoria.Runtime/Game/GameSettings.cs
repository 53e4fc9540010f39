#pragma warning disable 0109

using System;
using System.Linq;
using Unity.Profiling;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Serialization;
using UnityEngine.UI;

/// <summary>Game settings accessor and settings container</summary>
[Serializable]
public class GameSettings : SettingsBase<GameSettings>
{
    /// <summary>Current settings</summary>
    public static new GameSettings Current
    {
        get => Settings.Current.Game;
        set { Settings.Current.Game = value ?? new GameSettings(); RaiseChanged(); }
    }

    /// <summary>Version used when game settings were created</summary>
    [HideInInspector]
    public string OriginalVersion = "1.0.0.0";
    /// <summary>Profile from which this were exported</summary>
    [HideInInspector]
    public GUID OriginalProfile;
    /// <summary>Enable tutorial, when disabled, drillships spawn in harbor area</summary>
    [Tooltip("Enable tutorial, when disabled, drillships spawn in harbor area")]
    public bool Tutorial = true;
    /// <summary>Drillshhip difficulty, default value 1, value 2 spawns harder drillships</summary>
    [Tooltip("Drillship difficulty, default value 1, value 2 spawns harder drillships")]
    public float DrillshipDifficulty = 1f;
    /// <summary>Attack group multiplier, higher value = larger group of enemies attacking</summary>
    [Tooltip("Attack group multiplier")]
    public float AttackGroupSize = 1f; // Enemy attack group multiplier (1 = normal, >1 = bigger group)
    /// <summary>Defense enemies multiplier, higher value = more defending enemies</summary>
    [Tooltip("Defense group multiplier")]
    public float DefenseGroupSize = 1f; 
    /// <summary>Work group multiplier</summary>
    [FormerlySerializedAs("LandmarkGroupSize")]
    [Tooltip("Work group multiplier")]
    public float WorkGroupSize = 1f;
    /// <summary>Incoming damage multiplier for enemies</summary>
    [Tooltip("Incoming damage multiplier for enemies")]
    public float EnemyIncomingDamage = 1f;
    /// <summary>Incoming damage multiplier for player</summary>
    [Tooltip("Incoming damage multiplier for player")]
    public float PlayerIncomingDamage = 1f;
    /// <summary>Eruption frequency, 0 = never, 2 = 2x shorter eruption interval</summary>
    [Tooltip("Eruption frequency, 0 = never, 2 = 2x shorter eruption interval")]
    public float EruptionFrequency = 1f;
    /// <summary>Ore deposit yield multiplier, there will be always at least one item</summary>
    [Tooltip("Ore deposit yield multiplier, there will be always at least one item")]
    public float DepositRichness = 1f;
    /// <summary>How fast will enemies respawn</summary>
    [Tooltip("How fast will enemies respawn")]
    public float EnemyRespawnRate = 1f;

    /// <summary>Increases enemy respawn rate for every extra player in the game. 0.1 means +10% respawn rate per extra player - for 4 players respawn rate will be 30% higher</summary>
    [Tooltip("Increases enemy respawn rate for every extra player in the game.\r\n0.1 means +10% respawn rate per extra player\r\n - for 4 players respawn rate will be 30% higher")]
    public float RespawnRatePerExtraPlayer;

    /// <summary>Increases enemy group size for every extra player in the game. 0.1 means +10% group size per extra player - for 4 players group size will be 30% bigger</summary>
    [Tooltip("Increases enemy group size for every extra player in the game.\r\n0.1 means +10% group size per extra player\r\n - for 4 players group size will be 30% bigger")]
    public float GroupSizePerExtraPlayer;

    /// <summary>Write settings to network</summary>
    public static void Serialize(NetworkWriter writer, GameSettings value)
    {
        NetworkExtensions.WriteString(writer, value.OriginalVersion);
        writer.WriteGuid(value.OriginalProfile);
        writer.WriteBool(value.Tutorial);
        writer.WriteFloat(value.DrillshipDifficulty);
        writer.WriteFloat(value.AttackGroupSize);
        writer.WriteFloat(value.DefenseGroupSize);
        writer.WriteFloat(value.WorkGroupSize);
        writer.WriteFloat(value.EnemyIncomingDamage);
        writer.WriteFloat(value.PlayerIncomingDamage);
        writer.WriteFloat(value.EruptionFrequency);
        writer.WriteFloat(value.DepositRichness);
        writer.WriteFloat(value.EnemyRespawnRate);
        writer.WriteFloat(value.GroupSizePerExtraPlayer);
        writer.WriteFloat(value.RespawnRatePerExtraPlayer);
    }

    /// <summary>Read settings from network</summary>
    public static GameSettings Deserialize(NetworkReader reader)
    {
        return new GameSettings
        {
            OriginalVersion = NetworkExtensions.ReadString(reader),
            OriginalProfile = reader.ReadGuid(),
            Tutorial = reader.ReadBool(),
            DrillshipDifficulty = reader.ReadSingle(),
            AttackGroupSize = reader.ReadSingle(),
            DefenseGroupSize = reader.ReadSingle(),
            WorkGroupSize = reader.ReadSingle(),
            EnemyIncomingDamage = reader.ReadSingle(),
            PlayerIncomingDamage = reader.ReadSingle(),
            EruptionFrequency = reader.ReadSingle(),
            DepositRichness = reader.ReadSingle(),
            EnemyRespawnRate = reader.ReadSingle(),
            GroupSizePerExtraPlayer = reader.ReadSingle(),
            RespawnRatePerExtraPlayer = reader.ReadSingle(),
        };
    }
}

/// <summary>Game settings extensions</summary>
public static class GameSettingsExtensions
{
    /// <summary>Number of all players</summary>
    public static int PlayerCount => Player.Players.Count;
    /// <summary>Cap at 31 to avoid possible issues with extreme values while also providing more than enough control</summary>
    public static int ExtraPlayerCount => Mathf.Clamp(PlayerCount - 1, 0, 31);
    /// <summary>Return respawn rate for number of players</summary>
    public static float GetRespawnRate(this GameSettings settings, int extraPlayerCount)
    {
        return settings.EnemyRespawnRate * CalculateMultiplier(settings.RespawnRatePerExtraPlayer, extraPlayerCount);
    }

    /// <summary>Return group size multiplier for number of players</summary>
    public static float GetGroupSizeMultiplier(this GameSettings settings, int extraPlayerCount)
    {
        return CalculateMultiplier(settings.GroupSizePerExtraPlayer, extraPlayerCount);
    }

    /// <summary>Return multiplier based on number of players</summary>
    private static float CalculateMultiplier(float valuePerExtraPlayer, int extraPlayerCount)
    {
        return 1 + extraPlayerCount * Math.Max(0, valuePerExtraPlayer);
    }
}
