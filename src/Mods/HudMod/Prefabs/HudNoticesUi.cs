/*
 * Displays each notice raised through HudNotices as its own entry under a container, and listens
 * only while enabled. Entries are pooled as child objects: OnAdded takes an inactive child or
 * clones the template, fills it in, and records an exit time of now plus MinDuration. Update
 * deactivates entries whose time has passed, which returns them to the pool.
 */
using System.Collections.Generic;
using UnityEngine;

public class HudNoticesUi : MonoBehaviour
{
    [NotNull]
    [SerializeField]
    private GameObject m_container;

    [NotNull]
    [SerializeField]
    private HudNoticeUi m_template;

    [NotNull]
    [SerializeField]
    private AudioSource m_audio;

    private List<(HudNoticeUi ui, float exitTime)> m_exitTimes = new List<(HudNoticeUi ui, float exitTime)>();

    private void OnEnable()
    {
        HudNotices.Added += OnAdded;
    }

    private void OnDisable()
    {
        HudNotices.Added -= OnAdded;

        foreach (var set in m_exitTimes)
        {
            ReturnInstance(set.ui);
        }
    }

    private void Update()
    {
        // The loop runs backward so that RemoveAt does not shift entries not yet checked.
        for (int i = m_exitTimes.Count - 1; i >= 0; i--)
        {
            if (Time.time >= m_exitTimes[i].exitTime)
            {
                ReturnInstance(m_exitTimes[i].ui);
                m_exitTimes.RemoveAt(i);
            }
        }
    }

    private void OnAdded(HudMessageData data)
    {
        var ui = GetInstance();
        // Audio
        if (data.Audio != null)
        {
            // There is one shared source, so a newer notice with audio replaces a clip that is
            // still playing.
            m_audio.clip = data.Audio;
            m_audio.Play();
        }

        // Image
        if (ui.Image != null)
        {
            ui.Image.overrideSprite = data.Sprite;
            ui.Image.DisableSpriteOptimizations();
        }

        // Title
        ui.Title.SetTextValue(data.Title.CreateSubformat());

        // Text
        ui.Text.SetTextValue(data.Text.CreateSubformat());


        m_exitTimes.Add((ui, Time.time + data.MinDuration));
    }

    private HudNoticeUi GetInstance()
    {
        // The scan runs only when there are more children than tracked entries, since only then
        // can an inactive child exist. For example, 3 children and 3 entries go straight to
        // cloning.
        if (m_exitTimes.Count < m_container.transform.childCount)
        {
            for (int i = 0; i < m_container.transform.childCount; i++)
            {
                Transform child = m_container.transform.GetChild(i);
                if (!child.gameObject.activeSelf)
                {
                    if (child.TryGetComponent(out HudNoticeUi ui))
                    {
                        // New and reused entries move to the first sibling position, which puts
                        // the newest first in the container's order.
                        child.SetAsFirstSibling();
                        child.gameObject.SetActive(true);
                        return ui;
                    }
                }
            }
        }

        var newUi = Instantiate(m_template, m_container.transform);
        newUi.transform.SetAsFirstSibling();
        newUi.gameObject.SetActive(true);
        return newUi;
    }

    private void ReturnInstance(HudNoticeUi ui)
    {
        ui.gameObject.SetActive(false);
    }

    [Button]
    private void Editor_AddNotice()
    {
        HudNotices.Add(null, "Test notice", $"Something important happened at frame {Time.frameCount}", null);
    }
}
