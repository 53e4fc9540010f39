using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System;
using UnityEngine;

/// <summary>
/// Holds properties which affect debug behaviour. Properties should be named
/// according to the user-visible strings and they should be in logical groups.
/// </summary>
public class DevSettings
{
  public static event Action Changed;

  /// <summary>
  /// Gets or sets debug settings instance.
  /// </summary>
  public static DevSettings Instance
  {
    get
    {
      if (m_instance == null)
      {
        m_instance = new DevSettings();
      }
      return m_instance;
    }
    set
    {
      m_instance = value;
      RaiseChanged();
    }
  }

  public static bool Enabled => UnityEngine.Application.isEditor || DevMode.Enabled;

  public static void Reset()
  {
    m_instance = new DevSettings();
    RaiseChanged();
  }

  public static void RaiseChanged()
  {
    Changed?.Invoke();
  }

  [Conditional("UNITY_EDITOR")]
  public void Load()
  {
    try
    {
      string path = Path.Combine(UnityEngine.Application.persistentDataPath, "DevSettings.json");
      if (File.Exists(path))
      {
        JsonUtility.FromJsonOverwrite(File.ReadAllText(path), this);
      }

      DebugShapeRenderer.SetEnabledCategories(EnabledDebugShapes);

      RaiseChanged();
    }
    catch
    {
      // ignored
    }
  }

  [Conditional("UNITY_EDITOR")]
  public void Save()
  {
    string json = JsonUtility.ToJson(this);
    string path = Path.Combine(UnityEngine.Application.persistentDataPath, "DevSettings.json");
    File.WriteAllText(path, json);
  }

  public bool InfiniteBuilding;

  public bool InfiniteAmmo;

  public bool InfiniteHealth;

  public bool DisableBlastDeath;

  public bool DisableAI;

  public bool DisableDrillshipSpawner;

  public bool DisableAgentSpawner;

  public bool DisableTurrets;

  public bool DisableDamageOverlay;

  public bool DisableMiningMarker;

  public bool DisableIslandTimeline;

  public bool DebugFPS;

  public bool DebugAudio;

  public bool DebugAI;

  public bool DebugAIVars;

  public bool FullHelp;

  public bool UnlockQuests;

  public bool DisableCrewChecks;

  public bool DebugWeapons;

  public bool DebugHealth;

  public bool DisableLocalInterpolation;

  public UiLayer HiddenUiLayers;

  /// <summary>
  /// Multiplies base character speed.
  /// </summary>
  public float CharacterSpeed = 1;

  /// <summary>
  /// Multiplies base surface character speed.
  /// </summary>
  public float SurfaceSpeed = 1;

  /// <summary>
  /// Multiplies base underground character speed.
  /// </summary>
  public float UndergroundSpeed = 1;

  /// <summary>
  /// Multiplies island time.
  /// </summary>
  public float IslandTimeMultiplier = 1;

  /// <summary>
  /// Multiplies inventory size.
  /// </summary>
  public int InventorySizeMultiplier = 1;

  public float ProductionMultiplier = 1;

  public float WeaponDamageMultiplier = 1;

  public float LookSensitivity = 1;

  public float HackSpeed = 1;

  public float ToolRotationSpring = 1;

  public float ToolMovementSpring = 1;

  public List<string> EnabledDebugShapes = new List<string>();

  public float AIEffectiveRangeMultiplier = 1;

  public float AIMaxRangeMultiplier = 1;

  private static DevSettings m_instance;
}
