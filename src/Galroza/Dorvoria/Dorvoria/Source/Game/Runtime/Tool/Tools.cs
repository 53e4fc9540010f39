using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Serialization;

/// <summary> Agent component which equips tools. </summary>
[ExecuteInEditMode] // Adjust attach pivot visibility in editor
public class Tools : ToolUser, IPersistentBehaviourLateLoad<DataTools> {
  #region Serialized

  /// <summary> Tools available without inventory item. </summary>
  [SerializeField, NotNull, Tooltip("Tools available without inventory item")]
  ToolItemDefinition[] m_defaultTools = EmptyArray<ToolItemDefinition>.Value;

  [Header("Tools data")]

  /// <summary> Agent inventory with equipable tool items. </summary>
  [SerializeField, NotNull] Inventory m_inventory = default;
  /// <summary> Position from which is the agent aiming, camera for players, arbitrary location for AI agents. </summary>
  [SerializeField, NotNull, Tooltip("Position from which is the agent aiming, camera for players, arbitrary location for AI agents")]
  Transform m_aimOrigin = default;
  /// <summary> Game object root for tools attachment. </summary>
  [SerializeField, NotNull, Tooltip("Object under which are the tools attached")]
  [FormerlySerializedAs("m_firstPersonPivot")] // OBSOLETE name
  GameObject m_attachPivot = default;
  /// <summary> Controls activation of attachment pivot when no tools are active. </summary>
  [SerializeField, Tooltip("Deactivate attach pivot when no tool is active")]
  bool m_activatePivot = default;
  /// <summary> Item definition representing the tool which is currently active. </summary>
  [SerializeField, Tooltip("Tool which is currently active")]
  ToolItemDefinition m_activeToolItem = default;

  #endregion

  /// <summary> Version of available tools (inventory+default) when cache was computed. </summary>
  int m_availableToolsVersion = -1;
  /// <summary> Cache for available tools (inventory+default). </summary>
  ArrayList<ToolItemDefinition> m_availableTools = new ArrayList<ToolItemDefinition>(16);
  /// <summary> Tool instances. </summary>
  Dictionary<ToolItemDefinition, Tool> m_instances = new Dictionary<ToolItemDefinition, Tool>(8);
  /// <summary> Currently spawned tool instance. </summary>
  Tool m_toolInstance = null;

  /// <summary> Tools available without inventory item. </summary>
  public ToolItemDefinition[] DefaultTools { get => m_defaultTools; set => m_defaultTools = value; }

  public override InventoryBase Inventory => m_inventory;
  public override Tool ActiveTool => m_toolInstance;
  public override QTransform AimOrigin => m_aimOrigin;
  public GameObject ToolAttachPivot => m_attachPivot;
  public ToolItemDefinition ActiveToolItem => m_activeToolItem;
  /// <summary> Complete list of tools the agent can use. </summary>
  public ArraySlice<ToolItemDefinition> AvailableTools => GetAvailableTools();
  /// <summary> Tool instances, create on demand. </summary>
  public DictionaryReader<ToolItemDefinition, Tool> Instances => m_instances;

  void OnValidate() {
    if (Application.isPlaying && isActiveAndEnabled && !gameObject.IsPrefab()) {
      // Activation state doesn't match behavior state
      if (m_activeToolItem != (m_toolInstance != null ? m_toolInstance.Item : null)) ActivateTool(m_activeToolItem);
    }
  }

  protected override void Awake() {
    base.Awake();

    // Listen to spawn event to update instance rebuild observer (needs early order)
    netIdentity.OnClientSpawn += OnSpawnDespawn;
    netIdentity.OnClientDespawn += OnSpawnDespawn;

    ActivateToolAttach();

    if (Application.isPlaying) {
      // Create instances of default tools
      foreach (var tool in m_defaultTools) {
        var instance = Instantiate(tool.Prefab,
            m_attachPivot.transform.position, m_attachPivot.transform.rotation, m_attachPivot.transform);
        instance.gameObject.SetActive(false);
        m_instances[tool] = instance;
      }
    }
  }

  void OnEnable() {
    if (Application.isPlaying) {
      SpawnTool(m_activeToolItem);
    }
  }

  void OnDisable() {
    // Destroy tool instance when disabled
    if (Application.isPlaying) {
      SpawnTool(null);
      if (m_activatePivot) m_attachPivot.SetActive(false);
    }
  }

  void Update() {
    if (Application.isPlaying && NetworkServer.active) {
      if (m_activeToolItem != null && !CanUseTool(m_activeToolItem)) {
        m_activeToolItem = null;
        // Spawn server tool instance
        SpawnTool(null);
      } else if (m_toolInstance != null && netIdentity.localPlayerAuthority
          && netIdentity.connectionToClient != null
          && m_toolInstance.netIdentity.clientAuthorityOwner == null) {
        // Set authority on tool instance
        m_toolInstance.netIdentity.AssignClientAuthority(netIdentity.connectionToClient);
      }
    }
  }

  public void AddDefaultTool(ToolItemDefinition tool) {
    if (!m_defaultTools.Contains(tool)) {
      m_defaultTools = m_defaultTools.Append(tool);
      m_availableToolsVersion = -1; // Invalidate cache
    }
  }
  public void RemoveDefaultTool(ToolItemDefinition tool) {
    if (m_defaultTools.TryGetIndexOf(tool, out int index)) {
      m_defaultTools = m_defaultTools.Except(index);
      m_availableToolsVersion = -1; // Invalidate cache
    }
  }

  void OnSpawnDespawn(NetworkIdentity identity, NetworkConnection conn) {
    if (m_toolInstance != null) m_toolInstance.netIdentity.RebuildObserver(conn);
  }

  /// <summary> Check if tool item is currently active. </summary>
  public bool IsToolActive(Tool toolPrefab) => toolPrefab?.Item == ActiveToolItem;
  /// <summary> Check if tool item is currently active. </summary>
  public bool IsToolActive(ItemDefinition toolItem) => toolItem == ActiveToolItem;

  /// <summary> Switch active tool to item. </summary>
  public void ActivateTool(ToolItemDefinition tool) {
    m_activeToolItem = tool;
    SpawnTool(tool, true);
  }

  void SpawnTool(ToolItemDefinition toolItem, bool justEquipped = false) {
    if (NetworkServer.active) {
      if (m_toolInstance != null) {
        NetworkServer.UnSpawn(m_toolInstance.gameObject);
        DespawnActiveTool();
      }
      if (toolItem != null && CanUseTool(toolItem)) SpawnToolInstance(toolItem, justEquipped);
    } else {
      if (m_toolInstance != null) DespawnActiveTool();
      if (toolItem != null) SpawnToolInstance(toolItem, justEquipped);
    }
  }

  /// <summary> Instantiate the tool instance if needed, activate it and propagate the event. </summary>
  public Tool SpawnToolInstance(ToolItemDefinition toolItem, bool justEquipped = false) {
    m_activeToolItem = toolItem;
    ActivateToolAttach();

    bool justInstantiated = false;
    if (!m_instances.TryGetValue(toolItem, out m_toolInstance) || m_toolInstance == null) {
      // Create instance in player transform
      m_toolInstance = Instantiate(toolItem.Prefab,
          m_attachPivot.transform.position, m_attachPivot.transform.rotation, m_attachPivot.transform);
      m_instances[toolItem] = m_toolInstance;
      justInstantiated = true;
    }
    // Force reenable instance
    if (!m_toolInstance.isActiveAndEnabled || justInstantiated) {
      m_toolInstance.gameObject.SetActive(true);
      SetActiveToolAnimator();
      justInstantiated = true;

      if (ToolInput != null) ToolInput.ResetInput();
    }
    // Spawn tool instance for server
    if (NetworkServer.active) {
      NetworkServer.Spawn(m_toolInstance.netIdentity);
      if (netIdentity.localPlayerAuthority && netIdentity.connectionToClient != null) {
        m_toolInstance.netIdentity.AssignClientAuthority(netIdentity.connectionToClient);
      }
    }
    if (justInstantiated) m_toolInstance.OnActivated(justEquipped);
    return m_toolInstance;
  }

  /// <summary> Deactivate tool instance and fire activation event. </summary>
  public void DespawnActiveTool() {
    if (m_toolInstance != null) {
      ActivateToolAttach();
      m_toolInstance.OnDeactivated();
      m_toolInstance.gameObject.SetActive(false);
      m_toolInstance = null;
      SetActiveToolAnimator();
    }
  }

  /// <summary> Activate tools attach root if no tool is active and option is enabled. </summary>
  void ActivateToolAttach() {
    if (m_activatePivot) m_attachPivot.SetActive(m_activeToolItem != null);
  }

  /// <summary> Indicates whether agent has ability to use the given tool (inventory or default). </summary>
  public bool CanUseTool(ToolItemDefinition tool) {
    return tool == null || AvailableTools.Contains(tool);
  }

  /// <summary> Update and return complete list of tools the agent can use. </summary>
  ArrayList<ToolItemDefinition> GetAvailableTools() {
    if (m_availableToolsVersion != m_inventory.Version) {
      m_availableTools.Clear();
      // Default tools
      foreach (var tool in m_defaultTools) {
        if (!m_availableTools.Contains(tool)) m_availableTools.Add(tool);
      }
      // Inventory tools
      for (int i = 0; i < m_inventory.SlotCount; i++) {
        if (m_inventory.TryGetSlot(i, out var item)) {
          if (item.Item is ToolItemDefinition tool && !m_availableTools.Contains(tool))
            m_availableTools.Add(tool);
        }
      }
      m_availableToolsVersion = m_inventory.Version;
    }
    return m_availableTools;
  }

  void IPersistentBehaviourBase<DataTools>.Save(DataTools data) => data.ActiveTool = ActiveToolItem;

  void IPersistentBehaviourLateLoad<DataTools>.LateLoad(DataTools data) {
    // Set active tool bypassing inventory check
    m_activeToolItem = data.ActiveTool;
    // Else spawn flag is present and proper error is invoked
    if (isActiveAndEnabled) SpawnTool(m_activeToolItem);
  }
}
