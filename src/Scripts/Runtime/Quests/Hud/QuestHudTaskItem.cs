using System;
using Rock;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>Individual quest task item for the QuestHud</summary>
public class QuestHudTaskItem : LocalizedBehaviour, ITemplateItem<QuestHudItem, TaskActionData>, IHudMarker, IMapMarker
{
    [SerializeField]
    private TextMeshProUGUI m_title;
    [SerializeField]
    private GameObject m_progressContainer;
    [SerializeField]
    private Slider m_progress;
    [SerializeField]
    private TextMeshProUGUI m_progressText;
    [SerializeField]
    private TextMeshProUGUI m_description;
    [SerializeField]
    private TextMeshProUGUI m_debugText;
    [SerializeField]
    private Image m_descriptionIcon;
    [SerializeField]
    private GameObject m_descIconContainer;
    [SerializeField]
    private GameObject m_completed;
    [SerializeField, Tooltip("Format characters for player list")]
    [LocalizedStringFormat("quest.hud.playerFormat", "One item per line: separator, last separator, other players", 6, false)]
    private LocalizedString m_playersFormat = ", \r\n or \r\nother players";

    /// <summary>Fomatted quest name</summary>
    private StringBuilder m_nameText = new StringBuilder(48);
    /// <summary>Formatted quest short name</summary>
    private StringBuilder m_shortNameText = new StringBuilder(16);
    /// <summary>Formatted quest description</summary>
    private StringBuilder m_descriptionText = new StringBuilder(128);
    /// <summary>Last set progress</summary>
    private Progress m_lastSetProgress = Progress.Null;
    /// <summary>Last formatted preprocessing version</summary>
    private int m_preprocessingVersion = -1;
    /// <summary>Last formatted toolbar preprocessing verison</summary>
    private int m_toolbarVersion = -1;
    /// <summary>Cached name</summary>
    private string m_name;
    private HudMarkerElement m_lastElementPrefab;

    /// <summary>Context, this items belongs to</summary>
    public QuestHudItem Context { get; private set; }
    /// <summary>State of <see cref="Context"/>.</summary>
    public TaskActionData Data { get; private set; }
    /// <summary>Quest</summary>
    public QuestRuntime Quest { get; private set; }

    /// <summary>Icon used for the marker HUD</summary>
    public HudMarkerElement ElementPrefab { get; private set; }
    /// <summary>Position of this HUD marker</summary>
    Vector3 IHudMarker.Position => Data.Marker.Position;
    /// <summary>Max distance for HUD marker to be visible</summary>
    public float MaxDistance { get; private set; }
    /// <summary>Priority of the <see cref="HudMarkerElement"/></summary>
    public float Priority { get; private set; }
    /// <summary>Map marker data for the HUD marker</summary>
    MapMarkerData IMapMarker.Data => new MapMarkerData(Data.Marker.Position, Data.Marker.IslandLevel, Icon, GetCachedName(), default(Vector2), Data.Marker.Surface, fadeLabel: true);
    /// <summary>Stored name, Used to workaround stringbuilder issues</summary>
    public StringBuilder Name => m_nameText;
    /// <summary>Stored short name, Used to workaround stringbuilder issues</summary>
    public StringBuilder ShortName => m_shortNameText;
    /// <summary>Stored description, Used to workaround stringbuilder issues</summary>
    public StringBuilder Description => m_descriptionText;
    /// <summary>Task icon</summary>
    public Sprite Icon => Data.GetIcon(Quest);
    /// <summary>Hud marker is dynamic if it has movement constraints</summary>
    bool IHudMarker.IsDynamic => false;
    /// <summary>Owner of this marker</summary>
    Component IHudMarker.Owner => this;
    /// <summary>Primary UI element</summary>
    HudMarkerElement IHudMarker.UiElement => ElementPrefab;

    /// <summary>Called when this object is deactivated</summary>
    private void OnDisable()
    {
        TrackingHandler<IMapMarker>.RemoveInstance(this);
        HudMarkerLookup.Remove(this);
    }

    /// <summary>Called every frame when object is active</summary>
    private void Update()
    {
        HudMarkerLookup.UpdatePosition(this, Data.Marker.Position, MaxDistance);
    }

    /// <summary>Checks if the HUD marker is visible</summary>
    /// <param name="source">Source position</param>
    /// <param name="position">If visible, position of the marker</param>
    /// <param name="priority">If visible, priority of the marker</param>
    /// <returns>Returns true when visible</returns>
    bool IHudMarker.IsVisible(Vector3 source, out Vector3 position, out float priority)
    {
        position = Data.Marker.Position;
        priority = Priority;
        if (Data.Marker.Visible && ElementPrefab != null)
        {
            return (Data.Marker.Position - source).sqrMagnitude < MaxDistance * MaxDistance;
        }
        return false;
    }

    /// <summary>Set item up as child of context</summary>
    /// <param name="context">Item container</param>
    /// <param name="task">Quest task state data</param>
    public void Set(QuestHudItem context, TaskActionData task)
    {
        bool changed = !TaskActionData.DescriptionEquals(Data, task) || !(Data.Players == task.Players);
        changed |= !(TextPreProcessing.Version == m_preprocessingVersion);
        changed |= !(ToolbarConfig.Version == m_toolbarVersion);
        Context = context;
        Quest = context.Data.Quest;
        Data = task;
        ElementPrefab = ((task.Marker.ShowHudMarker && task.TaskDescription != null) ? task.TaskDescription.ElementPrefab : null);
        MaxDistance = ((task.TaskDescription != null) ? task.TaskDescription.MaxDistance : 0f);
        Priority = ((task.TaskDescription != null) ? task.TaskDescription.Priority : 0f);
        if (changed)
        {
            m_preprocessingVersion = TextPreProcessing.Version;
            m_toolbarVersion = ToolbarConfig.Version;
            QuestHudFormatter.Format(Data, Data.Name, m_playersFormat, m_nameText.Clear());
            QuestHudFormatter.Format(Data, Data.ShortName, m_playersFormat, m_shortNameText.Clear());
            QuestHudFormatter.Format(Data, Data.Description, m_playersFormat, m_descriptionText.Clear());
        }
        Progress progress = task.Progress;
        if (m_lastElementPrefab != ElementPrefab)
        {
            HudMarkerLookup.Remove(this);
            m_lastElementPrefab = ElementPrefab;
        }
        if (Data.Marker.Visible && MaxDistance > 0f)
        {
            TrackingHandler<IMapMarker>.AddInstance(this);
        }
        else
        {
            TrackingHandler<IMapMarker>.RemoveInstance(this);
        }
        if (ElementPrefab != null)
        {
            HudMarkerLookup.Add(this, Data.Marker.Position, MaxDistance);
        }
        else
        {
            HudMarkerLookup.Remove(this);
        }
        if (changed)
        {
            m_title.SetText(m_nameText);
            m_description.SetText(m_descriptionText);
        }
        m_descriptionIcon.sprite = Icon;
        m_descriptionIcon.DisableSpriteOptimizations();
        m_descIconContainer.SetActive(Icon != null);
        m_completed.SetActive(progress.IsCompleted);
        m_debugText.gameObject.SetActive(DevMode.EnabledOrEditor);
        if (DevMode.EnabledOrEditor && changed)
        {
            string name = context.Data.Quest.Quest.name;
            int prefixLength = Math.Max(name.IndexOf('_'), 3);
            SubformatStringSpan arg = new SubformatStringSpan(name, 0, prefixLength);
            if (task.DebugSource != null)
            {
                m_debugText.SetTextFormat("{0}: {1}, {2}", arg, (task.DebugSource != null) ? task.DebugSource.name : string.Empty, (task.TaskDescription != null) ? task.TaskDescription.name : string.Empty);
            }
            else
            {
                m_debugText.SetTextFormat("{0}: {1}", arg, (task.TaskDescription != null) ? task.TaskDescription.name : string.Empty);
            }
        }
        if (progress.TotalStepCount != 1)
        {
            if (progress != m_lastSetProgress)
            {
                m_lastSetProgress = progress;
                m_progressText.SetTextFormat("{0} / {1}", progress.CompletedStepCount, progress.TotalStepCount);
            }
            m_progressText.gameObject.SetActive(true);
            m_progress.normalizedValue = progress.NormalizedProgress;
            m_progressContainer.SetActive(true);
        }
        else
        {
            m_progress.normalizedValue = progress.NormalizedProgress;
            m_progressText.gameObject.SetActive(false);
            m_progressContainer.SetActive(true);
        }
    }

    /// <summary>Internal backing function, retusn a cached name</summary>
    /// <returns>Returns cached name as default string</returns>
    private string GetCachedName()
    {
        if (!m_nameText.EqualsString(m_name))
        {
            m_name = m_nameText.ToString();
        }
        return m_name;
    }

    protected override void Localize(LocalizationProcessor handler)
    {
        handler.Process(ref m_playersFormat);
        m_toolbarVersion = -1;
    }
}
