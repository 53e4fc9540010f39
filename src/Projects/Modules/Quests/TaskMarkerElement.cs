/*
 * Displays one quest task as a HUD marker: its short name, its icon, and either the quest or the
 * event background set. OnInitialize takes the QuestHudTaskItem from the source owner and draws
 * the marker once. After that, Update redraws it every frame, so changes to the task show up
 * without any change events.
 */
using Rock.Unity.Hud;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Dorvoria.Unity.Quests.Runtime;
using Dorvoria.Unity.Settings;

public class TaskMarkerElement : HudMarkerElement
{
    [SerializeField, NotNull]
    private TextMeshProUGUI m_text;

    [SerializeField, NotNull]
    private Image m_icon;

    [SerializeField, NotNull]
    private GameObject[] m_backgroundQuest;

    [SerializeField, NotNull]
    private GameObject[] m_backgroundEvent;

    private QuestHudTaskItem m_taskHud;

    private void Update()
    {
        UpdateUi();
    }

    protected override void OnInitialize()
    {
        // UpdateUi reads m_taskHud on every call, and this is where it is assigned from the
        // marker's source owner.
        m_taskHud = Source.Owner.GetComponent<QuestHudTaskItem>();
        UpdateUi();
    }

    private void UpdateUi()
    {
        m_text.SetText(m_taskHud.ShortName);
        m_icon.overrideSprite = m_taskHud.Icon;
        m_icon.DisableSpriteOptimizations();

        // Exactly one background set is visible at a time: the quest backgrounds when the task's
        // quest is not an event, and the event backgrounds when it is.
        foreach (GameObject backgroundQuest in m_backgroundQuest)
            backgroundQuest.SetActive(!m_taskHud.Quest.Quest.IsEvent);

        foreach (GameObject backgroundEvent in m_backgroundEvent)
            backgroundEvent.SetActive(m_taskHud.Quest.Quest.IsEvent);
    }
}
