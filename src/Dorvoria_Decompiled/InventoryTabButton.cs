/*
 * Keeps one inventory tab toggle in step with its tab each frame: the toggle can be clicked only
 * while the tab is available, shows on only while the container reports that tab active, and the
 * label fades when the tab is unavailable. Switching the toggle on asks the container to activate
 * the tab.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class InventoryTabButton : MonoBehaviour
{
	[SerializeField]
	private float m_inactiveAlpha = 0.2f;

	[NotNull]
	[SerializeField]
	private Toggle m_toggle;

	[NotNull]
	[SerializeField]
	private InventoryTabContainerUi m_container;

	[NotNull]
	[SerializeField]
	private InventoryTabUi m_tab;

	[SerializeField]
	private TextMeshProUGUI m_text;

	private void Reset()
	{
		m_toggle = GetComponentInChildren<Toggle>(includeInactive: true);
		m_container = GetComponentInParent<InventoryTabContainerUi>(includeInactive: true);
		// The button's position among all tab buttons under its parent picks the tab at that same
		// position in the container's Tabs.
		if (m_container != null && base.transform.parent.GetComponentsInChildren<InventoryTabButton>(includeInactive: true).TryGetIndexOf(this, out var index))
		{
			m_tab = m_container.Tabs.At(index);
		}
		m_text = GetComponentInChildren<TextMeshProUGUI>(includeInactive: true);
	}

	private void Awake()
	{
		m_toggle.onValueChanged.AddListener(OnToggleChanged);
	}

	private void Update()
	{
		bool isAvailable = m_tab.IsAvailable;
		m_toggle.interactable = isAvailable;
		// Setting the state without notify stops this frame sync from calling OnToggleChanged.
		m_toggle.SetIsOnWithoutNotify(isAvailable && m_container.IsActive(m_tab));
		if (m_text != null)
		{
			m_text.color = new Color(m_text.color.r, m_text.color.g, m_text.color.b, isAvailable ? 1f : m_inactiveAlpha);
		}
	}

	private void OnToggleChanged(bool isActive)
	{
		if (isActive)
		{
			m_container.ActivateTab(m_tab);
		}
	}
}
