/*
 * Quest-offer panel. Every frame, Update rebuilds two lists of available non-event quests from all
 * local quest-manager states, split into never-finished (new) and previously finished
 * (repeatable). It keeps SelectedQuest pointing at a listed quest, then lets
 * TemplateCollection.EnsureItems create one toggle row per quest, filled by the QuestRuntime
 * Setup. Row toggles call SelectNew or SelectRepeatable, and every selection change goes through
 * OnQuestSelected to redraw the detail panel. AcceptSelectedQuest starts the chosen quest.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.UI;

public class QuestGiverUi : UiContext, ITemplateInitializer<QuestRuntime>, ITemplateInitializer<Sprite>
{
    [SerializeField] private GameObject m_containerNew;
    [SerializeField] private GameObject m_containerRepeatable;
    [SerializeField] private GameObject m_noQuests;
    [SerializeField] private GameObject m_headerNew;
    [SerializeField] private GameObject m_headerRepeatable;
    [SerializeField] private Toggle m_itemTemplateNew;
    [SerializeField] private Toggle m_itemTemplateRepeatable;
    [SerializeField] private TextMeshProUGUI m_questTitle;
    [SerializeField] private TextMeshProUGUI m_questDescription;
    [SerializeField] private UiVideoPlayer m_player;
    [SerializeField] private GameObject m_iconContainer;
    [SerializeField] private Image m_iconTemplate;
    [SerializeField] private GameObject m_detailPanel;
    private List<QuestRuntime> m_new = new List<QuestRuntime>(8);
    private List<QuestRuntime> m_repeatable = new List<QuestRuntime>(8);

    [Display] public QuestRuntime SelectedQuest { get; private set; }

    private void OnEnable()
    {
        // Redraws details for whatever selection survives from a previous enable; Update corrects
        // it if that quest is no longer offered.
        OnQuestSelected();
    }

    private void Update()
    {
        var playerQuestManager = PlayerQuestManager.Local;
        m_new.Clear();
        m_repeatable.Clear();
        foreach (var state in playerQuestManager.States)
        {
            foreach (var quest in state.Manager.Quests)
            {
                if (!quest.Quest.IsEvent && quest.IsAvailable)
                {
                    if (quest.WasFinished)
                    {
                        m_repeatable.Add(quest);
                    }
                    else
                    {
                        m_new.Add(quest);
                    }
                }
            }
        }

        // A missing or no longer offered selection falls back to the first new quest, then the
        // first repeatable one, or null when both lists are empty.
        if (SelectedQuest == null || (!m_new.Contains(SelectedQuest) && !m_repeatable.Contains(SelectedQuest)))
        {
            SelectedQuest = m_new.FirstOrDefault() ?? m_repeatable.FirstOrDefault();
            OnQuestSelected();
        }

        if (m_headerNew != null)
        {
            m_headerNew.SetActive(m_new.Count > 0);
        }

        if (m_headerRepeatable != null)
        {
            m_headerRepeatable.SetActive(m_repeatable.Count > 0);
        }

        m_noQuests.SetActive(m_new.Count == 0 && m_repeatable.Count == 0);
        // allowSwitchOff lets every toggle in the group be off, so Setup can clear the new-quest
        // rows when the selection is elsewhere; it is turned back off after the rows are rebuilt.
        m_itemTemplateNew.group.allowSwitchOff = true;
        TemplateCollection.EnsureItems(this, m_containerNew, m_itemTemplateNew.gameObject, m_new.GetEnumerator());
        TemplateCollection.EnsureItems(this, m_containerRepeatable, m_itemTemplateRepeatable.gameObject, m_repeatable.GetEnumerator());
        m_itemTemplateNew.group.allowSwitchOff = false;
    }

    public void SelectNew(Toggle sender)
    {
        if (sender.isOn)
        {
            // The toggle's sibling index is used as the list index, so row order under the
            // container must match list order; an out-of-range index clears the selection.
            int index = sender.transform.GetSiblingIndex();
            SelectedQuest = index >= 0 && index < m_new.Count ? m_new[index] : null;
            OnQuestSelected();
        }
    }

    public void SelectRepeatable(Toggle sender)
    {
        if (sender.isOn)
        {
            int index = sender.transform.GetSiblingIndex();
            SelectedQuest = index >= 0 && index < m_repeatable.Count ? m_repeatable[index] : null;
            OnQuestSelected();
        }
    }

    private void OnQuestSelected()
    {
        if (SelectedQuest != null)
        {
            m_detailPanel.SetActive(true);
            m_questTitle.text = SelectedQuest.Quest.Name;
            m_questDescription.text = SelectedQuest.Quest.Description;
            // Icon rows are rebuilt from the quest's description icons through the Sprite Setup.
            TemplateCollection.EnsureItems(this, m_iconContainer, m_iconTemplate.gameObject, SelectedQuest.Quest.DescriptionAsset.DescriptionIcons.GetEnumerator());
            var clip = SelectedQuest.Quest.DescriptionAsset.Intro;
            m_player.gameObject.SetActive(clip != null);
            m_player.Play(clip);
        }
        else
        {
            m_detailPanel.SetActive(false);
        }
    }

    public void AcceptSelectedQuest()
    {
        if (SelectedQuest != null)
        {
            // Closes the enclosing screen before starting the quest and passing it to
            // SetSingleQuestVisible.
            GetComponentInParent<UiScreen>().CloseScreen();
            PlayerQuestManager.Local.StartQuest(SelectedQuest);
            PlayerQuestManager.Local.SetSingleQuestVisible(SelectedQuest);
        }
    }

    void ITemplateInitializer<QuestRuntime>.Setup(GameObject instance, QuestRuntime data)
    {
        instance.GetComponentInChildren<TextMeshProUGUI>().text = data.Quest.Name;
        instance.GetComponent<Toggle>().isOn = SelectedQuest == data;

        // Expects the row's last child to carry an Image, which receives the quest's group icon as
        // an override sprite.
        instance.transform.GetChild(instance.transform.childCount - 1).GetComponent<Image>().overrideSprite = data.Quest.DescriptionAsset.GroupIcon;
    }

    void ITemplateInitializer<Sprite>.Setup(GameObject instance, Sprite data)
    {
        if (instance.TryGetComponentSafe(out Image image))
        {
            image.sprite = data;
        }
    }
}
