/*
 * A Unity UI slot that shows one saved game and saves, loads or deletes it. Its slot number comes
 * from its position among its siblings: the first SlotCount positions are manual slots, the next
 * AutoSlotCount are autosaves, and later ones use the quicksave format. That number picks both the
 * file name and the shown label. Refresh runs on enable and after changes: it loads the screenshot
 * thumbnail and base data for an existing save, then UpdateVisuals fills the labels. Disabling the
 * slot destroys the thumbnail texture.
 */
using System.IO;

using TMPro;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[ExecuteInEditMode]
public class SaveLoadButton : LocalizedBehaviour, IPointerClickHandler
{
	/// <summary>
	/// File-name formats passed to SavedGame; the displayed formats come from Texts instead.
	/// </summary>
	public const string FileSlotFormat = "Slot{0:00}";

	public const string FileAutoSlotFormat = "Autosave{0:00}";

	public const string FileQuickSlotFormat = "Quicksave";

	public int SlotCount = 12;

	public int AutoSlotCount = 2;

	[LocalizedStringFormat(6)]
	[Tooltip("Display texts, separated by newline. SlotFormat, AutosaveFormat, QuicksaveFormat, DateTimeFormat, Empty")]
	public LocalizedString Texts = LocalizedString.Null;

	private SplitCache m_cache = SplitCache.NewLineSplit;

	private SavedGame m_save;

	private string m_localizedName;

	private Texture2D m_texture;

	private DataSceneBase m_baseData;

	[NotNull]
	public UiScreen CompatibilityError;

	[NotNull]
	public UiScreen EditSaveScreen;

    [NotNull]
    public UiScreen DeleteSaveScreen;

    [NotNull]
	public UnityEngine.UI.Button Button;

	[NotNull]
	public TextMeshProUGUI Name;

	[NotNull]
	public TextMeshProUGUI Description;

    [NotNull]
    public TextMeshProUGUI Version;

    [NotNull]
	public UiHover Hover;

	[NotNull]
	public RawImage Thumbnail;

	public TextMeshProUGUI SavedText;

	public bool IsSave;

	/// <summary>
	/// Each display format is read from Texts by index through m_cache, with the literal given as
	/// the fallback.
	/// </summary>
	public string SlotFormat => m_cache.GetPart(Texts, 0, "Slot {0}");

	public string AutosaveFormat => m_cache.GetPart(Texts, 1, "Autosave {0}");

	public string QuicksaveFormat => m_cache.GetPart(Texts, 2, FileQuickSlotFormat);

	public string DateTimeFormat => m_cache.GetPart(Texts, 3, "yyyy-MM-dd HH:mm");

	public string EmptyText => m_cache.GetPart(Texts, 4, "Empty");

	/// <summary>
	/// One-based, so the first sibling is slot 1.
	/// </summary>
	public int SlotIndex => transform.GetSiblingIndex() + 1;

	public SavedGame Save
	{
		get
		{
			if (m_save == null)
			{
				// With 12 slots and 2 autosaves, sibling index 12 gives SlotIndex 13, which
				// resolves to "Autosave01".
				m_save = new SavedGame(GetSlotName(FileSlotFormat, FileAutoSlotFormat, FileQuickSlotFormat));
				// Refresh reads m_localizedName right after touching Save, so it is set here or by
				// SetData.
				m_localizedName = GetSlotName(SlotFormat, AutosaveFormat, QuicksaveFormat);
			}

			return m_save;
		}
	}

	protected override void Awake()
	{
		base.Awake();

		Button.onClick.AddListener(OnClick);
	}

	private void OnEnable()
	{
		Refresh();
	}

	private void OnDisable()
	{
		ReleaseThumbnail();
	}

	public void SetData(SavedGame save, string localizedName)
	{
		m_save = save;
		m_localizedName = localizedName;
		// Refresh reloads the thumbnail only when none is held, so the old save's texture must go
		// first.
		ReleaseThumbnail();
		Refresh();
	}

	public static string GetSlotName(int slotIndex, int slotCount, int autoSlotCount, string slotFormat = FileSlotFormat, string autosaveFormat = FileAutoSlotFormat, string quicksaveFormat = FileQuickSlotFormat)
	{
		// Quicksave slots receive slotIndex minus both counts; "Quicksave" has no placeholder, so
		// every such slot maps to that one file name.
		if (slotIndex <= slotCount)
		{
			return string.Format(slotFormat, slotIndex);
		}
		else if (slotIndex <= slotCount + autoSlotCount)
		{
			return string.Format(autosaveFormat, (slotIndex - slotCount));
		}
		else
		{
			return string.Format(quicksaveFormat, (slotIndex - slotCount - autoSlotCount));
		}
	}

	public string GetSlotName(string slotFormat, string autosaveFormat, string quicksaveFormat)
	{
		return GetSlotName(SlotIndex, SlotCount, AutoSlotCount, slotFormat, autosaveFormat, quicksaveFormat);
	}

	public void Delete()
	{
		// Holding Shift skips the confirmation dialog.
		if (Input.GetKey(KeyCode.RightShift) || Input.GetKey(KeyCode.LeftShift))
		{
			DeleteSaveFile();
		}
		else
		{
			((UiScreenManager)UiScreenManager<MainMenuManager>.Instance).Open(DeleteSaveScreen).GetComponent<UiDialog>().OnSubmit = () =>
			{
				DeleteSaveFile();
			};
		}
	}

	public void DeleteSaveFile()
	{
        Save.Delete();
        ReleaseThumbnail();
        Refresh();
    }

    public void OpenSettings()
	{
		// The settings come from the stored base data of this slot's save.
		var settings = (DataGameSettings)Save.LoadBaseData().Settings;
		((UiScreenManager)UiScreenManager<MainMenuManager>.Instance).Open(EditSaveScreen).GetComponent<EditSaveSettingsUi>().SetSavedGame(Save, settings);
	}

    private void Refresh()
    {
		var save = Save;
		Name.text = m_localizedName;
		// A texture that is already loaded is kept.
		if (m_texture == null && save.Exists && File.Exists(save.ScreenshotPath))
		{
			ReloadThumbnail();
		}

		if (save.Exists)
		{
			LoadBaseData();
		}

		UpdateVisuals();
	}

    private void ReloadThumbnail()
    {
		ReleaseThumbnail();

		byte[] data = File.ReadAllBytes(m_save.ScreenshotPath);
		// The 2x2 size is temporary, because LoadImage resizes the texture to the image.
		m_texture = new Texture2D(2, 2, TextureFormat.BGRA32, false);
		m_texture.LoadImage(data);
		// These flags keep the runtime texture out of saved scenes and builds, since the script
		// also runs in edit mode.
		m_texture.hideFlags = HideFlags.DontSaveInEditor | HideFlags.DontSaveInBuild;
		m_texture.name = Name.text + " screenshot";
	}

	private void ReleaseThumbnail()
    {
		if (m_texture != null)
		{
			// DestroyImmediate also works in edit mode, where Destroy is not allowed.
			DestroyImmediate(m_texture);
			m_texture = null;
		}
	}

	private void LoadBaseData()
    {
		m_baseData = Save.LoadBaseData();
	}

	private void OnClick()
	{
		if (IsSave)
		{
			Save.Save();

			// Saving writes a new screenshot, so the thumbnail is reloaded unconditionally.
			ReloadThumbnail();
			LoadBaseData();
			UpdateVisuals();
			// This also hides SavedText on every slot, so it must run before this slot shows its
			// own.
			RefreshButtons();

			if (SavedText != null)
			{
				SavedText.gameObject.SetActive(true);
			}
		}
		else
		{
			// Holding Ctrl or Shift sets the first Load flag; a failed load opens the
			// compatibility error screen.
			if (!Save.Load(Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.LeftShift), true))
			{
				((UiScreenManager)UiScreenManager<MainMenuManager>.Instance).Open(CompatibilityError);
			}
		}
	}

	private void RefreshButtons()
	{
		foreach (var button in gameObject.GetRoot().GetComponentsInChildren<SaveLoadButton>())
		{
			button.UpdateVisuals();
		}
	}

	private void UpdateVisuals()
	{
		if (SavedText != null)
		{
			SavedText.gameObject.SetActive(false);
		}

		if (Save.Exists)
		{
			Description.text = Save.LastWrite.ToString(DateTimeFormat);
			// The version appears only when it differs from the running build. This relies on
			// m_baseData having been loaded for an existing save.
			Version.text = m_baseData.Version != Application.version ? m_baseData.Version : string.Empty;
			Button.interactable = true;
			Thumbnail.texture = m_texture;
			Thumbnail.enabled = m_texture != null;
			Hover.enabled = !IsSave;
		}
		else
		{
			Description.text = EmptyText;
			Version.text = string.Empty;
			// An empty slot can be clicked only in save mode.
			Button.interactable = IsSave;
			Thumbnail.texture = m_texture;
			Thumbnail.enabled = m_texture != null;
			Hover.enabled = false;
		}
	}

	protected override void Localize(LocalizationProcessor handler)
	{
		handler.Process(ref Texts);
	}

	void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
	{
		if (eventData.button == PointerEventData.InputButton.Right)
		{
			// Ctrl and right-click deletes at once, without a dialog.
			if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
			{
				if (Save.Exists)
				{
					Save.Delete();

					ReleaseThumbnail();
					RefreshButtons();
				}
			}
		}
	}
}
