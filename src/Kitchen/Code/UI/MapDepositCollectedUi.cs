/*
 * Shows a floating "+amount" marker each time this UI's train mines an item. While enabled it
 * listens to the static MiningEvent.Mined event and resolves the train from the UiContext target.
 * Each accepted event starts a coroutine that clones the indicator template, drifts it at a fixed
 * velocity, fades it out and then destroys it. m_instances records every clone so that disabling
 * the component can remove any that are still showing.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MapDepositCollectedUi : MonoBehaviour
{
    [NotNull]
    [SerializeField]
    private RectTransform m_parent;

    [NotNull]
    [SerializeField]
    private RectTransform m_itemIndicator;

    [SerializeField]
    private float m_fadeStart = 1.0f;

    [SerializeField]
    private float m_fadeLength = 1.0f;

    [SerializeField]
    private Vector2 m_velocity = new Vector2(0.0f, 100.0f);

    private readonly List<RectTransform> m_instances = new List<RectTransform>();
    private EventHandler<MiningEvent> m_onMined;
    private UiContext m_context;
    private Train m_train;

    private void Awake()
    {
        m_context = GetComponentInParent<UiContext>();
        m_onMined = OnMined;
    }

    private void OnEnable()
    {
        if (m_context.Context != null)
        {
            m_train = m_context.Context.GetComponentInParent<Train>();
        }

        MiningEvent.Mined += m_onMined;
    }

    private void OnDisable()
    {
        MiningEvent.Mined -= m_onMined;
        // The train is looked up again on the next OnEnable, so it can follow a changed UiContext
        // target.
        m_train = null;

        foreach (RectTransform instance in m_instances)
        {
            if (instance != null)
            {
                Destroy(instance.gameObject);
            }
        }
    }

    [Button]
    private void EditorTest()
    {
        StartCoroutine(AnimateIndicator(RuntimeAssetDatabase.Get<ItemDefinition>().FirstOrDefault(s => s.name.Contains("Ore", System.StringComparison.OrdinalIgnoreCase)), 5));
    }

    private void OnMined(MiningEvent data)
    {
        // Clones destroyed when their animation ends stay in the list as Unity-null references, so
        // they are pruned here.
        m_instances.RemoveAll((RectTransform s) => s == null);

        // Comparing against the train's netIdentity keeps markers to mining done by this UI's own
        // train.
        if (data.Item != null && data.Amount > 0 && m_train != null && data.Miner == m_train.netIdentity && !DevSettings.Instance.DisableMiningMarker)
        {
            StartCoroutine(AnimateIndicator(data.Item, data.Amount));
        }
    }

    private IEnumerator AnimateIndicator(ItemDefinition item, int amount)
    {
        var instance = Instantiate(m_itemIndicator, m_parent);
        instance.GetComponentInChildren<Image>().sprite = item.Icon;
        instance.GetComponentInChildren<TextMeshProUGUI>().text = "+" + amount.ToString();
        CanvasGroup group = instance.GetComponent<CanvasGroup>();
        // The template may be kept inactive, so the clone is switched on explicitly.
        instance.gameObject.SetActive(true);
        m_instances.Add(instance);

        float time = 0.0f;
        while (time < m_fadeStart + m_fadeLength)
        {
            // With fadeStart 1 and fadeLength 1, alpha stays at 1 until one second, is 0.5 at 1.5
            // seconds, and the loop ends at 2 seconds.
            group.alpha = 1.0f - Mathf.InverseLerp(m_fadeStart, m_fadeStart + m_fadeLength, time);
            instance.anchoredPosition += m_velocity * Time.deltaTime;
            time += Time.deltaTime;
            yield return null;
        }

        Destroy(instance.gameObject);
    }
}
