/*
 * Shows one quest entry in the HUD: its icon, name, description, quest or event styling, and one
 * child task row for each action. Set compares the incoming actions with the stored Data. If the
 * actions are a different object, the item rebinds quietly and any flash is cleared. If they are
 * the same object but the TaskVersion changed, the background flashes and the task-changed sound
 * plays. The Flash coroutine fades the background alpha from 0 up to 1 and back down, m_flashCount
 * times. The task rows are reconciled from the actions' data through TemplateCollection.
 */
using System.Collections;
using Rock;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>Container for QuestHud task items</summary>
public class QuestHudItem : MonoBehaviour, ITemplateItem<QuestHud, QuestHud.Info>
{
    [SerializeField]
    private int m_flashCount = 3;
    [SerializeField]
    private float m_flashFrequency = 1f;
    [SerializeField]
    private Image m_icon;
    [SerializeField]
    private TextMeshProUGUI m_title;
    [SerializeField]
    private TextMeshProUGUI m_description;
    [SerializeField, NotNull]
    private AudioSource m_taskChangedAudio;
    [SerializeField]
    private GameObject m_backgroundQuest;
    [SerializeField]
    private GameObject m_backgroundEvent;
    [SerializeField]
    private GameObject m_questPrefix;
    [SerializeField]
    private GameObject m_eventPrefix;
    [SerializeField]
    private GameObject m_taskContainer;
    [SerializeField]
    private QuestHudTaskItem m_template;
    [SerializeField, NotNull]
    private Image m_flashBackground;
    /// <summary>
    /// Holds the TaskVersion seen on the previous Set call. The next call compares against it to
    /// detect a task change.
    /// </summary>
    private int m_taskVersion;

    /// <summary>Context, this items belongs to</summary>
    public QuestHud Context { get; private set; }
    /// <summary>Current quest state</summary>
    public QuestHud.Info Data { get; private set; }

    /// <summary>Set item up as child of context</summary>
    /// <param name="context">Item container</param>
    /// <param name="info">Quest state data</param>
    public void Set(QuestHud context, QuestHud.Info info)
    {
        Context = context;
        QuestRuntime quest = info.Quest;
        QuestActions actions = info.Actions;
        // Data is replaced only in this branch, so the flash branch runs only when the same
        // actions object is passed again with a newer version.
        if (Data.Actions != info.Actions)
        {
            StopAllCoroutines();
            // Setting the alpha to zero hides a flash that may have been left partway through when
            // the coroutine was stopped.
            m_flashBackground.color = new Color(1f, 1f, 1f, 0f);
            Data = info;
        }
        else if (actions.TaskVersion != m_taskVersion)
        {
            StopAllCoroutines();
            StartCoroutine(Flash());
            // The sound is not restarted while it is still playing, so several changes close
            // together do not stack.
            if (!m_taskChangedAudio.isPlaying)
            {
                m_taskChangedAudio.Play();
            }
        }
        m_taskVersion = actions.TaskVersion;
        m_icon.overrideSprite = quest.Quest.Icon;
        m_icon.DisableSpriteOptimizations();
        m_title.text = quest.Quest.Name;
        m_description.text = quest.Quest.Description;
        m_backgroundQuest.SetActive(!quest.Quest.IsEvent);
        m_backgroundEvent.SetActive(quest.Quest.IsEvent);
        m_questPrefix.SetActive(!quest.Quest.IsEvent);
        m_eventPrefix.SetActive(quest.Quest.IsEvent);
        TemplateCollection.Ensure(m_taskContainer, m_template, this, actions.Data.GetEnumerator());
    }

    private IEnumerator Flash()
    {
        float alpha = 0f;
        float sign = 1f;
        int count = m_flashCount;
        while (count > 0)
        {
            // Alpha changes by 2 × frequency per second. With a frequency of 1, the fade up takes
            // 0.5 s and the fade down takes 0.5 s, so three flashes last about 3 s.
            alpha += m_flashFrequency * Time.deltaTime * sign * 2f;
            if (alpha >= 1f)
            {
                alpha = 1f;
                sign = -1f;
            }
            else if (alpha <= 0f)
            {
                alpha = 0f;
                sign = 1f;
                // A flash is counted only when alpha comes back to 0, so the coroutine always
                // finishes with the background fully transparent.
                count--;
            }
            m_flashBackground.color = new Color(1f, 1f, 1f, alpha);
            yield return null;
        }
    }
}
