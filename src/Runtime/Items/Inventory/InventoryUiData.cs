/*
 * Holds the display data for an inventory panel: the inventory it shows, a column count, localized
 * title, short name, description and hold text, an icon and a background sprite. Awake hands the
 * component to LocalizationManager, which calls Localize so that each localized string field is
 * processed by reference. FormerlySerializedAs keeps values saved under the older field names.
 */
using Rock;
using UnityEngine;
using UnityEngine.Serialization;

namespace Dorvoria
{
	public class InventoryUiData : MonoBehaviour, ILocalizable
	{
		[NotNull]
		[SerializeField]
		private InventorySlotsBase m_inventory;
		[FormerlySerializedAs("ColumnCount")]
		[SerializeField]
		[Tooltip("Used for display panels, -1 if not applicable")]
		private int m_columnCount = -1;
		[SerializeField]
		[LocalizedStringFormat("{0}.inventory.title", "Title of this inventory")]
		[Tooltip("Title of this inventory\r\n e.g.Cargo Module Top")]
		private LocalizedString m_inventoryTitle = LocalizedString.Empty;
		[SerializeField]
		[LocalizedStringFormat("{0}.inventory.shortName", "Short name of this inventory")]
		[Tooltip("Short name of this inventory, used for tab name\r\n e.g. Storage")]
		private LocalizedString m_inventoryShortName = LocalizedString.Empty;
		[FormerlySerializedAs("m_description")]
		[LocalizedStringFormat("{0}.inventory.description", "Tooltip for this inventory")]
		[SerializeField]
		[Tooltip("Description of this inventory, used as tooltip")]
		private LocalizedString m_description = LocalizedString.Empty;
		[LocalizedStringFormat("{0}.inventory.hold", "Inventory hold")]
		[SerializeField]
		[FormerlySerializedAs("m_title")]
		[Tooltip("Text describing inventory hold state\r\n e.g. Inventory slots: 3 / 20")]
		private LocalizedString m_inventoryHold = "Inventory slots: {0} / {1}";
		[SerializeField]
		[Tooltip("Inventory icon, used in inventory tabs in front of the short name")]
		private Sprite m_titleIcon;
		[Tooltip("Inventory background image, used behind inventory slots")]
		[SerializeField]
		private Sprite m_backgroundOverlay;
		public InventorySlotsBase Inventory => m_inventory;
		public int ColumnCount => m_columnCount;
		/// <summary>
		/// Each text property converts its localized field to a string.
		/// </summary>
		public string Title => m_inventoryTitle;
		public string ShortName => m_inventoryShortName;
		public string Description => m_description;
		public string Hold => m_inventoryHold;
		public Sprite TitleIcon => m_titleIcon;
		public Sprite BackgroundOverlay => m_backgroundOverlay;
		private void Awake()
		{
			LocalizationManager.Localize(this);
		}
		void ILocalizable.Localize(LocalizationProcessor handler)
		{
			handler.Process(ref m_inventoryTitle);
			handler.Process(ref m_inventoryShortName);
			handler.Process(ref m_description);
			handler.Process(ref m_inventoryHold);
		}
	}
}
