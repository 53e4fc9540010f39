/*
 * Quest-log panel listing the local player's active events, active quests and completed non-event
 * quests. Each frame, Update reloads all three lists through Load, sorted by descending priority
 * with the class's own comparer. It then repairs SelectedQuest and rebuilds toggle rows with
 * TemplateCollection.EnsureItems, which calls the QuestRuntime Setup for each row. Selection
 * changes go through OnQuestSelected, which redraws the details and sets which visibility and
 * abandon controls apply. The action methods act on SelectedQuest through
 * PlayerQuestManager.Local.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using System;
using System.Collections;
using System.Collections.Generic;

public class QuestLogUi : UiContext, ITemplateInitializer<QuestRuntime>, ITemplateInitializer<Sprite>, IComparer<QuestRuntime>
{
    [SerializeField] private GameObject m_eventPanel;
    [SerializeField] private GameObject m_eventContainer;
    [SerializeField] private Toggle m_eventTemplate;
    [SerializeField] private GameObject m_questPanel;
    [SerializeField] private GameObject m_questContainer;
    [SerializeField] private Toggle m_questTemplate;
    [SerializeField] private GameObject m_completedPanel;
    [SerializeField] private GameObject m_completedContainer;
    [SerializeField] private Toggle m_completedTemplate;
    [SerializeField] private TextMeshProUGUI m_questTitle;
    [SerializeField] private TextMeshProUGUI m_questDescription;
    [SerializeField] private UiVideoPlayer m_player;
    [SerializeField] private GameObject m_iconContainer;
    [SerializeField] private Image m_iconTemplate;
    [SerializeField] private Toggle m_questVisible;
    [SerializeField] private Button m_setVisible;
    [SerializeField] private Button m_abandonButton;
    [SerializeField] private GameObject m_detailPanel;
    private List<QuestRuntime> m_activeEvents = new List<QuestRuntime>(8);
    private List<QuestRuntime> m_activeQuests = new List<QuestRuntime>(8);
    private List<QuestRuntime> m_completedQuests = new List<QuestRuntime>(8);

    [Display] public QuestRuntime SelectedQuest { get; private set; }

    private void OnEnable()
    {
        OnQuestSelected();
    }

    private void Update()
    {
        Load(true, false, this, m_activeEvents);
        Load(false, false, this, m_activeQuests);
        Load(false, true, this, m_completedQuests);

        // If the selection is in none of the lists, it falls back to the first event, then the
        // first active quest, then the first completed quest, or null.
        if (SelectedQuest == null || (!m_activeEvents.Contains(SelectedQuest) && !m_activeQuests.Contains(SelectedQuest) && !m_completedQuests.Contains(SelectedQuest)))
        {
            SelectedQuest = m_activeEvents?.FirstOrDefault() ?? m_activeQuests?.FirstOrDefault() ?? m_completedQuests?.FirstOrDefault();
            OnQuestSelected();
        }

        m_eventPanel.SetActive(m_activeEvents.Count > 0);
        // && binds tighter than ||, so the quest panel shows when there are active quests, or when
        // all three lists are empty, so it also appears when no other panel would.
        m_questPanel.SetActive(m_activeQuests.Count > 0 || m_activeEvents.Count == 0 && m_completedQuests.Count == 0);
        m_completedPanel.SetActive(m_completedQuests.Count > 0);
        // Switch-off is allowed on the event toggle group while rows are rebuilt, so Setup can
        // leave every row off; it is disabled again afterwards.
        m_eventTemplate.group.allowSwitchOff = true;
        TemplateCollection.EnsureItems(this, m_eventContainer, m_eventTemplate.gameObject, m_activeEvents.GetEnumerator());
        TemplateCollection.EnsureItems(this, m_questContainer, m_questTemplate.gameObject, m_activeQuests.GetEnumerator());
        TemplateCollection.EnsureItems(this, m_completedContainer, m_completedTemplate.gameObject, m_completedQuests.GetEnumerator());
        m_eventTemplate.group.allowSwitchOff = false;
    }

    /// <summary>
    /// Collects quests whose IsEvent equals events and that are completed or active depending on
    /// completed, then sorts them with sorter. result is cleared first so it reflects only the
    /// current frame.
    /// </summary>
    private static void Load(bool events, bool completed, IComparer<QuestRuntime> sorter, List<QuestRuntime> result)
    {
        result.Clear();
        foreach (var state in PlayerQuestManager.Local.States)
        {
            foreach (var quest in state.Manager.Quests)
            {
                if (quest.Quest.IsEvent == events)
                {
                    if (completed ? quest.IsCompleted : quest.IsActive)
                    {
                        result.Add(quest);
                    }
                }
            }
        }

        result.Sort(sorter);
    }

    public void SelectEvent(Toggle sender)
    {
        if (sender.isOn)
        {
            // The sibling index doubles as the list index, so row order must follow list order; an
            // out-of-range index clears the selection.
            int index = sender.transform.GetSiblingIndex();
            SelectedQuest = index >= 0 && index < m_activeEvents.Count ? m_activeEvents[index] : null;
            OnQuestSelected();
        }
    }

    public void SelectQuest(Toggle sender)
    {
        if (sender.isOn)
        {
            int index = sender.transform.GetSiblingIndex();
            SelectedQuest = index >= 0 && index < m_activeQuests.Count ? m_activeQuests[index] : null;
            OnQuestSelected();
        }
    }

    public void SelectCompletedQuest(Toggle sender)
    {
        if (sender.isOn)
        {
            int index = sender.transform.GetSiblingIndex();
            SelectedQuest = index >= 0 && index < m_completedQuests.Count ? m_completedQuests[index] : null;
            OnQuestSelected();
        }
    }

    private void OnQuestSelected()
    {
        if (SelectedQuest != null)
        {
            // Only the out values are used; visibleQuest is compared with the selection below.
            PlayerQuestManager.Local.TryGetVisibleQuest(out var visibleQuest, out var queestManager);
            m_detailPanel.SetActive(true);
            m_questTitle.text = SelectedQuest.Quest.Name;
            m_questDescription.text = SelectedQuest.Quest.Description;
            TemplateCollection.EnsureItems(this, m_iconContainer, m_iconTemplate.gameObject, SelectedQuest.Quest.DescriptionAsset.DescriptionIcons.GetEnumerator());
            var clip = SelectedQuest.Quest.DescriptionAsset.Outro;
            m_player.gameObject.SetActive(clip != null);
            m_player.Play(clip);

            if (m_questVisible != null)
            {
                m_questVisible.gameObject.SetActive(!SelectedQuest.Quest.IsEvent);
                // The HUD toggle is hidden for events, shows whether this is the visible quest,
                // and can only be changed while the quest is active.
                m_questVisible.isOn = SelectedQuest == visibleQuest;
                m_questVisible.interactable = SelectedQuest.IsActive;
            }

            if (m_setVisible != null)
            {
                m_setVisible.gameObject.SetActive(!SelectedQuest.Quest.IsEvent);
                // Enabled only for an active quest that is not already the visible one.
                m_setVisible.interactable = SelectedQuest.IsActive && SelectedQuest != visibleQuest;
            }

            // Events can never be abandoned; other quests only while active.
            m_abandonButton.interactable = !SelectedQuest.Quest.IsEvent && SelectedQuest.IsActive;
        }
        else
        {
            m_detailPanel.SetActive(false);
        }
    }

    public void SetQuestActive()
    {
        if (SelectedQuest != null && !SelectedQuest.Quest.IsEvent)
        {
            PlayerQuestManager.Local.SetSingleQuestVisible(SelectedQuest);
            OnQuestSelected();
        }
    }

    public void ShowSelectedQuestOnHud(bool show)
    {
        if (SelectedQuest != null)
        {
            // Sets the quest's own IsVisible flag directly instead of going through
            // PlayerQuestManager, then redraws.
            SelectedQuest.IsVisible = show;
            OnQuestSelected();
        }
    }

    public void AbandonSelectedQuest()
    {
        if (SelectedQuest != null)
        {
            // There is no redraw here; the next Update reselects if the aborted quest has left
            // every list.
            PlayerQuestManager.Local.AbortQuest(SelectedQuest);
        }
    }

    void ITemplateInitializer<QuestRuntime>.Setup(GameObject instance, QuestRuntime data)
    {
        instance.GetComponentInChildren<TextMeshProUGUI>().text = data.Quest.Name;
        instance.GetComponent<Toggle>().isOn = SelectedQuest == data;

        instance.transform.GetChild(instance.transform.childCount - 1).GetComponent<Image>().overrideSprite = data.Quest.DescriptionAsset.GroupIcon;
    }

    void ITemplateInitializer<Sprite>.Setup(GameObject instance, Sprite data)
    {
        if (instance.TryGetComponentSafe(out Image image))
        {
            image.sprite = data;
        }
    }

    int IComparer<QuestRuntime>.Compare(QuestRuntime x, QuestRuntime y)
    {
        // The arguments are swapped so higher priority sorts first: priorities 5 and 1 give 5
        // before 1. List.Sort is unstable, so quests with equal priority may swap order between
        // frames.
        return y.Quest.Priority.CompareTo(x.Quest.Priority);
    }
}
