/*
 * Drives one row of the workshop mod list for a pair of local and workshop items. Set decides
 * which variants exist, and UpdateData puts the shown variant into m_data and fills the title,
 * description, preview and multiplayer markers. Update runs every frame: it keeps the shown
 * variant in step with the selection held by WorkshopBaseUi, sets button visibility and writes the
 * state line. The remaining public methods are button handlers that act on the shown item through
 * SteamUGC, the Steam overlay or WorkshopBaseUi.
 */
using System;
using System.IO;
using JetBrains.Annotations;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ModManagerItemUi : MonoBehaviour, ITemplateItem<object, WorkshopBaseUi.ItemPair>
{
    /// <summary>
    /// Treated as an extra state bit. UpdateData marks the title when it is set, and Update strips
    /// it before looking up state text.
    /// </summary>
    const EItemState ItemStateRefreshing = (EItemState)0x4000;

    [NotNull, SerializeField] private TMP_Text m_title;
    [NotNull, SerializeField] private TMP_Text m_description;
    [NotNull, SerializeField] private RawImage m_preview;
    [NotNull, SerializeField] private WorkshopBaseUi m_managerUi;
    [SerializeField] private Button m_hiddenInfo;
    [SerializeField] private Button m_variantSwitch;
    [SerializeField] private Button m_update;
    [SerializeField] private Button m_publish;
    [SerializeField] private Button m_openContent;
    [SerializeField] private Button m_openPage;
    [SerializeField] private Button m_unsubscribe;
    [SerializeField] private Button m_subscribe;
    [SerializeField] private Toggle m_selection;
    [NotNull, SerializeField] private TMP_Text m_state;
    [NotNull, SerializeField] private WorkshopItemStateTexts m_states;
    [NotNull, SerializeField] private GameObject m_clientServer;
    [NotNull, SerializeField] private GameObject m_serverOnly;
    [NotNull, SerializeField] private GameObject m_clientOnly;
    [NotNull, SerializeField] private GameObject m_singlePlayer;
    [NotNull, SerializeField] private GameObject m_local;
    WorkshopBaseUi.ItemPair m_dataPair;
    WorkshopItem m_data;
    bool m_hasLocalMod;
    bool m_hasWorkshopMod;
    bool m_showLocalMod;

    public PublishedFileId_t Id => new PublishedFileId_t(m_data.Id);
    public WorkshopItem Item => m_data;
    public WorkshopItem Data => m_data;

    void Update()
    {
        // When both variants exist, the local one wins. If its ModId is selected, the workshop
        // ModId is deselected and the row switches to local. Selecting the workshop ModId switches
        // the row back only while local is shown.
        if (m_hasLocalMod && m_hasWorkshopMod)
        {
            if (m_managerUi.IsSelected(m_dataPair.LocalItem.ModId))
            {
                m_managerUi.SetSelected(m_dataPair.WorkshopItem.ModId, false);
                if (!m_showLocalMod)
                {
                    m_showLocalMod = true;
                    UpdateData();
                }
            }
            else if (m_managerUi.IsSelected(m_dataPair.WorkshopItem.ModId) && m_showLocalMod)
            {
                m_showLocalMod = false;
                UpdateData();
            }
        }

        // An item counts as updatable when it is not up to date, needs an update or is not
        // installed. The button stays disabled while a download is running or pending.
        var hasUpdate = !Item.IsUpToDate || Item.State.HasFlag(EItemState.k_EItemStateNeedsUpdate) ||
                        !Item.State.HasFlag(EItemState.k_EItemStateInstalled);
        var isDownloading = (Item.State & (EItemState.k_EItemStateDownloading | EItemState.k_EItemStateDownloadPending)) != 0;
        // Subscription is read from the workshop item even when the local variant is shown.
        var isSubscribed = m_dataPair.WorkshopItem.State.HasFlag(EItemState.k_EItemStateSubscribed);

        // The hidden marker shows only for a private workshop item owned by the current Steam
        // user.
        if (m_hiddenInfo != null && Steam.IsInitialized)
            m_hiddenInfo.gameObject.SetActive(m_hasWorkshopMod && m_dataPair.WorkshopItem.Visibility == ERemoteStoragePublishedFileVisibility.k_ERemoteStoragePublishedFileVisibilityPrivate && m_dataPair.WorkshopItem.Owner == Steam.SteamUserId);

        if (m_variantSwitch != null)
            m_variantSwitch.gameObject.SetActive(m_hasLocalMod && m_hasWorkshopMod);

        if (m_update != null)
        {
            m_update.gameObject.SetActive(!Item.IsLocal);
            m_update.interactable = hasUpdate && !isDownloading;
        }

        if (m_publish != null)
        {
            m_publish.gameObject.SetActive(Item.IsLocal);
        }

        if (m_openContent != null)
            m_openContent.interactable = !string.IsNullOrEmpty(Item.Path);

        if (m_openPage != null)
            m_openPage.interactable = Item.Id != 0;

        if (m_unsubscribe != null)
        {
            m_unsubscribe.gameObject.SetActive(isSubscribed);
            m_unsubscribe.interactable = true;
        }

        if (m_subscribe != null)
        {
            m_subscribe.gameObject.SetActive(!isSubscribed);
            m_subscribe.interactable = Item.Id != 0;
        }

        // Items with any of these three tags get no selection toggle unless the shown variant is
        // local.
        var showSelection = Item.IsLocal || !Item.HasAnyTag(new string[] { "Paint job", "Decals", "Drillships" });
        m_selection.gameObject.SetActive(showSelection);
        m_selection.isOn = m_managerUi.IsSelected(Item.ModId);

        if (Item.IsLocal)
        {
            if (Item.Id == 0)
            {
                m_state.text = "Never uploaded";
            }
            else if (WorkshopUpload.TryGetProgress(Id, out var s, out var transferred, out var total))
            {
                // Upload progress is capped below completion: 50 of 100 bytes shows 50%, while 100
                // of 100, or a total of 0, shows 99%.
                var progress = Mathf.Min(total > 0 ? (float)transferred / total : 1f, 0.99f);
                var status = s.ToString().Replace("k_EItemUpdateStatus", string.Empty);
                m_state.text = $"{status}, {progress * 100f:0.}%";
            }
            else
            {
                m_state.text = $"Last update {Item.LastUpdated.ToLocalTime():yyyy-MM-dd HH:mm}";
            }
            // Local items stop here, so the download and state lines below apply only to workshop
            // items.
            return;
        }

        // Download info is shown only while Steam reports bytes to fetch. For example, 5242880
        // done of 10485760 gives "Downloading 10.00 MB, 50%".
        if (Steam.IsInitialized && SteamUGC.GetItemDownloadInfo(Id, out var done, out var todo) && todo > 0)
        {
            var progress = todo > 0 ? done / (float)todo : 1f;
            var totalMB = todo / 1024f / 1024f;
            var s = m_states.TryGetText(EItemState.k_EItemStateDownloading, out var text) ? text : "Downloading";
            m_state.text = $"{s} {totalMB:0.00} MB, {progress * 100f:0.}%\r\n{Item.LastUpdated.ToLocalTime():yyyy-MM-dd HH:mm}";
        }
        else
        {
            var size = Item.Size > 0 ? $", {Item.Size / 1024f / 1024f:0.00} MB" : string.Empty;
            var state = Item.State & ~ItemStateRefreshing;
            // Without a configured text, the enum name minus its k_EItemState prefix is used. The
            // size suffix is left out when the size is 0 or less.
            var s = m_states.TryGetText(state, out var text) ? text : state.ToString().Replace("k_EItemState", string.Empty);
            m_state.text = $"{s}{size}\r\n{Item.LastUpdated.ToLocalTime():yyyy-MM-dd HH:mm}";
        }
    }

    public void Set(object context, WorkshopBaseUi.ItemPair data)
    {
        // A workshop variant counts alongside a local one only when it is subscribed. An
        // unsubscribed workshop copy of a local mod therefore shows only the local item.
        m_hasLocalMod = data.LocalItem.ModId.IsValid;
        m_hasWorkshopMod = data.WorkshopItem.ModId.IsValid && (!m_hasLocalMod || data.WorkshopItem.State.HasFlag(EItemState.k_EItemStateSubscribed));
        m_dataPair = data;
        UpdateData();
    }

    private void UpdateData()
    {
        // With one variant, the flag is forced to that variant. With both, the previous choice is
        // kept across Set calls.
        if (!m_hasLocalMod)
            m_showLocalMod = false;
        else if (!m_hasWorkshopMod)
            m_showLocalMod = true;
        m_data = m_showLocalMod ? m_dataPair.LocalItem : m_dataPair.WorkshopItem;
        if (m_data.IsLocal)
        {
            m_title.text = m_data.Title ?? "- no title -";
            m_description.text = m_data.Description ?? "-- LOCAL MOD --";
            SetMultiplayerMode(ModMultiplayerMode.Invalid);
        }
        else
        {
            var mpMode = ModUtils.GetMultiplayerMode(m_data.Tags);
            // Workshop details may still be loading, so the title falls back to the local title
            // and then to a placeholder with the item id.
            m_title.text = m_data.Title ?? m_dataPair.LocalItem.Title ?? $"loading... {m_data.Id}";
            if (m_data.State.HasFlag(ItemStateRefreshing))
                m_title.text += " ...";
            m_description.text = m_data.Description ?? "- no description -";
            SetMultiplayerMode(mpMode);
        }

        m_preview.texture = m_data.Preview;
        // Without a preview texture, the color is the default, which is fully transparent, so the
        // empty image is hidden.
        m_preview.color = m_preview.texture != null ? Color.white : default;
    }

    private void SetMultiplayerMode(ModMultiplayerMode mode)
    {
        // Each marker matches one mode. Local items pass Invalid, so only the local marker shows.
        m_clientServer.SetActive(mode == ModMultiplayerMode.ClientServer);
        m_serverOnly.SetActive(mode == ModMultiplayerMode.ServerOnly);
        m_clientOnly.SetActive(mode == ModMultiplayerMode.ClientOnly);
        m_singlePlayer.SetActive(mode == ModMultiplayerMode.SinglePlayer);
        m_local.SetActive(mode == ModMultiplayerMode.Invalid);
    }

    public void SwitchVariant()
    {
        // The selection moves from the old variant's ModId to the new one, so a selected row stays
        // selected after switching.
        if (m_selection.isOn)
            m_managerUi.SetSelected(m_data.ModId, false);
        m_showLocalMod = !m_showLocalMod;
        UpdateData();
        if (m_selection.isOn)
            m_managerUi.SetSelected(m_data.ModId, true);
    }

    public void Subscribe()
    {
        SteamUGC.SubscribeItem(Id);
        m_managerUi.Refresh();
    }

    public void Unsubscribe()
    {
        SteamUGC.UnsubscribeItem(Id);
    }

    public void OpenModFolder()
    {
        // Opens the folder only when the path is set and the directory exists.
        if (!string.IsNullOrEmpty(Item.Path) && Directory.Exists(Item.Path))
            Application.OpenURL("file://" + Item.Path);
    }

    public void OpenModPage()
    {
        var url = $"https://steamcommunity.com/sharedfiles/filedetails/?id={Item.Id}";
        // Falls back to the system browser when Steam is not initialized, its overlay is disabled,
        // or either Shift key is held.
        if (!Steam.IsInitialized || !SteamUtils.IsOverlayEnabled() || Input.GetKey(KeyCode.RightShift) || Input.GetKey(KeyCode.LeftShift))
            Application.OpenURL(url);
        else
            SteamFriends.ActivateGameOverlayToWebPage(url);
    }

    public void SetSelected(bool isSelected)
    {
        m_managerUi.SetSelected(Item.ModId, isSelected);
    }

    public void UpdateMod()
    {
        // Passing true requests a high-priority download. A false return is only logged.
        if (!SteamUGC.DownloadItem(Id, true))
            Debug.LogError("SteamUGC.DownloadItem returned false: " + Item.ToString());
    }

    public void PublishMod()
    {
        ModManagerUi.PublishMod(Item);
    }
}
