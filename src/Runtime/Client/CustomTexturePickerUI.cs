/*
 * Lets the player browse decal packs, pick one decal for a caller, and manage pack folders and
 * their Steam Workshop copies. Show stores the caller's callback and builds m_decalPacks from
 * local packs (via LocalDecals) and from subscribed Workshop items tagged "Decals" that
 * DecalDownloader reports as downloaded. RefreshUi then creates one tab per pack, and SelectTab
 * fills the decal buttons for the chosen pack. Every handler shares m_decalPacks and
 * m_lastSelectedTab, and tab and button child indices are used directly as list indices, so list
 * order and UI children must stay in step. Steam events rebuild the list, patch one entry, or
 * report an upload result.
 */
using Steamworks;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

public class CustomTexturePickerUI : MonoBehaviour
{
    /// <summary>
    /// Characters matching this pattern are stripped from typed pack names. The default keeps only
    /// ASCII letters, digits and spaces, so "My-Pack!" becomes "MyPack".
    /// </summary>
    [SerializeField]
    private string m_regExPattern = "[^a-zA-Z0-9 ]";
    [NotNull][SerializeField] private PaintCameraController m_paintCameraController = null!;
    [NotNull][SerializeField] private ActiveUiSelection m_selection = null!;
    [NotNull][SerializeField] private Transform m_buttonsParent = null!;
    [NotNull][SerializeField] private Transform m_button = null!;
    [NotNull][SerializeField] private Transform m_tab = null!;
    [NotNull][SerializeField] private Button m_uploadButton = null!;
    [NotNull][SerializeField] private Button m_reloadButton = null!;
    [NotNull][SerializeField] private Button m_deleteButton = null!;
    [NotNull][SerializeField] private Button m_openButton = null!;
    [Header("Create decal window")]
    [NotNull][SerializeField] private Transform m_createDecalWindow = null!;
    [NotNull][SerializeField] private TMPro.TMP_InputField m_inputField = null!;
    [NotNull][SerializeField] private TMPro.TMP_Text m_pathText = null!;
    [NotNull][SerializeField] private GameObject m_createFolder = null!;
    [NotNull][SerializeField] private GameObject m_openFolder = null!;
    [Header("Uploading decal window")] 
    [NotNull][SerializeField] private GameObject m_uploadingWindow = null!;
    [NotNull][SerializeField] private GameObject m_isUploadingText = null!;
    [NotNull][SerializeField] private GameObject m_finishedUploadingText = null!;
    [NotNull][SerializeField] private GameObject m_couldNotFinishUploadingText = null!;
    [NotNull][SerializeField] private GameObject m_uploadFinishedConfirmButton = null!;
    
    /// <summary>
    /// Index into both m_decalPacks and the tab children. SelectTab clamps it into range; the
    /// upload and reload handlers only check that it is below the list count.
    /// </summary>
    private int m_lastSelectedTab;
    /// <summary>
    /// Set by Show, invoked by SetTexture, and cleared in OnDisable so a closed picker cannot
    /// deliver decals to an old caller.
    /// </summary>
    private Action<DecalResource>? m_setTextureCallback;

    /// <summary>
    /// Data behind one tab. Id is the LocalDecals key for local packs and the Workshop item id for
    /// subscribed packs.
    /// </summary>
    public struct DecalPack
    {
        public string PackName;
        public ulong Id;
        public PackState State;
        public string DirectoryPath;
        public DecalResource[] Decals;

        /// <summary>
        /// State decides the tab's label suffix and which buttons are enabled. UploadedLocal marks
        /// a local folder whose info file holds a nonzero item id.
        /// </summary>
        public enum PackState
        {
            Subscribed,
            Local,
            UploadedLocal
        }
    }

    private List<DecalPack> m_decalPacks = new List<DecalPack>();

    private void OnEnable()
    {
        // Subscribed only while enabled, so the list is only rebuilt for a visible picker.
        SubscribedItems.Changed += OnSubscribedItemsChanged;
        DecalDownloader.DecalPackDownloaded += OnDecalPackDownloaded;
    }
    private void OnDisable()
    {
        SubscribedItems.Changed -= OnSubscribedItemsChanged;
        DecalDownloader.DecalPackDownloaded -= OnDecalPackDownloaded;
        m_setTextureCallback = null;
        
        // Both modal windows are hidden so the next Show starts without them.
        m_uploadingWindow.SetActive(false);
        m_createDecalWindow.gameObject.SetActive(false);
    }

    /// <summary>
    /// Runs every frame: it sanitizes the name field and shows "open folder" if Decals/&lt;name&gt;
    /// under persistentDataPath exists, otherwise "create folder". An empty or whitespace name
    /// hides both.
    /// </summary>
    private void Update()
    {
        if (!m_inputField.text.IsNullOrWhiteSpace())
        {
            // The stripped text is written back to the field. If the input held only stripped
            // characters, it becomes empty and the next frame takes the else branch.
            m_inputField.text = Regex.Replace(m_inputField.text, m_regExPattern, "");
            if (Directory.Exists(Path.Combine(Application.persistentDataPath, "Decals", m_inputField.text)))
            {
                m_pathText.text = Path.Combine(Application.persistentDataPath, "Decals", m_inputField.text);
                m_openFolder.SetActive(true);
                m_createFolder.SetActive(false);
            }
            else
            {
                m_pathText.text = Path.Combine(Application.persistentDataPath, "Decals", m_inputField.text);
                m_openFolder.SetActive(false);
                m_createFolder.SetActive(true);
            }
        }
        else
        {
            m_pathText.text = "";
            m_openFolder.SetActive(false);
            m_createFolder.SetActive(false);
        }
    }
    private void OnApplicationFocus(bool focus)
    {
        // On regaining focus, folder contents may have changed outside the game. Local packs are
        // rescanned and the selected pack reloaded, but not while the create or upload window is
        // open.
        if (enabled && focus && !m_createDecalWindow.gameObject.activeSelf && !m_uploadingWindow.gameObject.activeSelf)
        {
            LocalDecals.RefreshDecalPacks(true);
            ReloadSelectedDecalPack();
            SelectTab(m_lastSelectedTab);
        }
    }

    public void OnClose()
    {
        m_paintCameraController.Apply(true, 255);
        m_paintCameraController.RefreshDecalUI();
    }

    //Buttons
    public void Show(Action<DecalResource> callback)
    {
        // Activating the object first runs OnEnable, which subscribes the event handlers before
        // the list is built. Resetting the tab to 0 opens the first pack.
        gameObject.SetActive(true);
        m_setTextureCallback = callback;
        m_lastSelectedTab = 0;
        GetAllDecalPacks();
        RefreshUi();

    }
    public void RefreshSubscribed()
    {
        SubscribedItems.Refresh();
    }

    
    //refreshing ui
    private void RefreshUi()
    {
        // Sizes the tab container to one child per pack, so that child i is labelled and selected
        // as m_decalPacks[i].
        TemplateCollection.Ensure(m_tab.parent.gameObject, null, m_decalPacks.Count, HideFlags.DontSave);

        for (int i = 0; i < m_decalPacks.Count; i++)
        {
            string packName = m_decalPacks[i].PackName;
            // A pack "Foo" is labelled "Foo (subscribed)" or "Foo (uploaded)". Local packs get no
            // suffix, which is what SelectTab(string) relies on when it matches a bare folder
            // name.
            if (m_decalPacks[i].State == DecalPack.PackState.Subscribed)
            {
                packName = m_decalPacks[i].PackName + " (subscribed)";
            }
            else if (m_decalPacks[i].State == DecalPack.PackState.UploadedLocal)
            {
                packName = m_decalPacks[i].PackName + " (uploaded)";
            }
            m_tab.parent.GetChild(i).GetComponentInChildren<TMPro.TMP_Text>().text = packName;
        }
        ShowDecalOptionsButtons();
        SelectTab(m_lastSelectedTab);
    }
    private void ShowDecalOptionsButtons()
    {
        // Guards against both an empty list and a stale index. Upload and Open stay disabled for
        // subscribed packs, while Reload and Delete work for every state.
        bool packAvailable = m_decalPacks.Count > 0 && m_lastSelectedTab < m_decalPacks.Count;

        m_uploadButton.interactable = packAvailable ? m_decalPacks[m_lastSelectedTab].State != DecalPack.PackState.Subscribed : false;
        m_reloadButton.interactable = packAvailable;
        m_deleteButton.interactable = packAvailable;
        m_openButton.interactable = packAvailable ? m_decalPacks[m_lastSelectedTab].State != DecalPack.PackState.Subscribed : false;
    }


    //decal packs
    private void GetAllDecalPacks()
    {
        // Rebuilt from scratch: local packs are added first, then subscribed ones, which fixes the
        // tab order.
        m_decalPacks.Clear();
        // If the rescan returns false, no local packs are listed this time, but subscribed packs
        // still are.
        if (LocalDecals.RefreshDecalPacks(true))
        {
            foreach (KeyValuePair<ulong, LocalDecalPack> pack in LocalDecals.Packs)
            {
                // A zero id from the pack's info file is treated as never uploaded.
                ulong itemId = WorkshopUtils.ReadInfoFile(pack.Value.Path);
                DecalPack newPack = new DecalPack()
                {
                    PackName = pack.Value.Name,
                    Id = pack.Value.Id,
                    DirectoryPath = pack.Value.Path,
                    State = itemId == 0 ? DecalPack.PackState.Local : DecalPack.PackState.UploadedLocal,
                    Decals = pack.Value.LoadAllDecals()
                };
                m_decalPacks.Add(newPack);
            }
        }

        foreach (var item in SubscribedItems.Items)
        {
            // Items without the tag, or whose Download call returns false, are skipped here.
            // OnDecalPackDownloaded can add them later.
            if (item.HasTag("Decals") && DecalDownloader.Download(item.Id, out string decalPackPath))
            {
                DecalPack subscribedPack = new DecalPack()
                {
                    PackName = item.Title,
                    Id = item.Id,
                    DirectoryPath = decalPackPath,
                    State = DecalPack.PackState.Subscribed,
                    Decals = LoadSubscribedPackDecals(item.Id, decalPackPath)
                };
                m_decalPacks.Add(subscribedPack);
            }
        }
    }

    private DecalResource[] LoadSubscribedPackDecals(ulong itemId, string directory)
    {
        var decals = new List<DecalResource>();
        var itemDecals = DecalDownloader.GetDecals(itemId, directory);
        foreach (ushort decalId in itemDecals)
        {
            // Definitions are looked up by an id built from 1, the decal id and the item id. Null
            // results are dropped, so the array can be shorter than the id list, and button
            // indices refer to this filtered array.
            DecalResource decal = DynamicAssetDatabase.LoadDynamicDefinition(DynamicAssetDatabase.CreateDynamicAssetId(1, decalId, itemId)) as DecalResource;
            if (decal != null)
            {
                decals.Add(decal);
            }
        }
        return decals.ToArray();
    }


    //Steam
    private void OnSubscribedItemsChanged()
    {
        GetAllDecalPacks();
        RefreshUi();
    }
    private void OnDecalPackDownloaded(ulong workshopId, string directory)
    {
        int index = -1;
        // Downloads for items not found in SubscribedItems are ignored.
        if (SubscribedItems.TryFindItem(workshopId, 0, SubscribedItems.Items.Count, out index))
        {
            DecalPack subscribedPack = new DecalPack()
            {
                PackName = SubscribedItems.Items[index].Title,
                DirectoryPath = directory,
                Id = SubscribedItems.Items[index].Id,
                State = DecalPack.PackState.Subscribed,
                Decals = LoadSubscribedPackDecals(workshopId, directory)
            };
            for (int i = 0; i < m_decalPacks.Count; i++)
            {
                // Matching is by directory, so a re-download replaces the existing tab in place
                // instead of adding a duplicate.
                if (m_decalPacks[i].DirectoryPath == directory)
                {
                    m_decalPacks[i] = subscribedPack;
                    RefreshUi();
                    return;
                }
            }
            m_decalPacks.Add(subscribedPack);
            RefreshUi();
        }
    }
    
    //Upload decal pack
    public void UploadSelectedDecalPack()
    {
        if (m_lastSelectedTab >= m_decalPacks.Count)
        {
            return;
        }
        DecalPack pack = m_decalPacks[m_lastSelectedTab];
        var tags = new [] { "Decals" };
        
        // Only the in-progress text is shown until OnDecalPackUploaded swaps in the result text
        // and the confirm button.
        m_uploadingWindow.SetActive(true);
        m_isUploadingText.SetActive(true);
        m_couldNotFinishUploadingText.SetActive(false);
        m_finishedUploadingText.SetActive(false);
        m_uploadFinishedConfirmButton.SetActive(false);
        
        var update = new WorkshopItemUpload
        {
            ItemId = WorkshopUtils.ReadInfoFile(pack.DirectoryPath),
            Title = pack.PackName,
            Metadata = null,
            ChangeNote = string.Empty,
            Tags = tags,
            ContentPath = pack.DirectoryPath,
            PreviewPath = GetThumbnail(pack.DirectoryPath),
            Dependencies = EmptyArray<ModId>.Value,
            Visibility = (int)ERemoteStoragePublishedFileVisibility.k_ERemoteStoragePublishedFileVisibilityPublic
        };

        // The second delegate argument, Steamworks' I/O failure flag, is discarded; success is
        // judged only from m_eResult.
        CallResult<SubmitItemUpdateResult_t>.APIDispatchDelegate apiCall = (param, _) => OnDecalPackUploaded(param);
        WorkshopUpload.Upload(update, null, apiCall);
    }
    public void OnDecalPackUploaded(SubmitItemUpdateResult_t param)
    {
        if (param.m_eResult != EResult.k_EResultOK)
        {
            m_isUploadingText.SetActive(false);
            m_finishedUploadingText.SetActive(false);
            m_couldNotFinishUploadingText.SetActive(true);
            m_uploadFinishedConfirmButton.SetActive(true);
        }
        else
        {
            // After a successful upload, the uploader subscribes to the published item and the
            // subscription list is refreshed.
            SteamUGC.SubscribeItem(param.m_nPublishedFileId);
            SubscribedItems.Refresh();
            m_isUploadingText.SetActive(false);
            m_finishedUploadingText.SetActive(true);
            m_couldNotFinishUploadingText.SetActive(false);
            m_uploadFinishedConfirmButton.SetActive(true);
            
            ReloadSelectedDecalPack();
        }
    }

    //Button actions
    
    //Reload selected decal pack
    public void ReloadSelectedDecalPack()
    {
        if (m_lastSelectedTab >= m_decalPacks.Count)
        {
            return;
        }
        // A subscribed pack is fetched again through DecalDownloader; any other state is rebuilt
        // from its local folder. If Download or Rebuild returns false, the entry is left
        // unchanged.
        DecalPack old = m_decalPacks[m_lastSelectedTab];
        if (old.State == DecalPack.PackState.Subscribed)
        {
            if (DecalDownloader.Download(old.Id, out string decalPackPath))
            {
                DecalPack subscribedPack = new DecalPack()
                {
                    PackName = old.PackName,
                    Id = old.Id,
                    DirectoryPath = decalPackPath,
                    State = old.State,
                    Decals = LoadSubscribedPackDecals(old.Id, decalPackPath)
                };
                m_decalPacks[m_lastSelectedTab] = subscribedPack;
            }
        }
        else
        {
            if (LocalDecals.TryGetDecalPack(old.Id, out LocalDecalPack localPack))
            {
                if (localPack.Rebuild())
                {
                    DecalPack localDecalPack = new DecalPack()
                    {
                        PackName = localPack.Name,
                        Id = localPack.Id,
                        DirectoryPath = localPack.Path,
                        State = old.State,
                        Decals = localPack.LoadAllDecals()
                    };
                    m_decalPacks[m_lastSelectedTab] = localDecalPack;
                }
            }
        }
    }
    
    //Open selected directory in file explorer
    public void OpenFileExplorerForSelected()
    {
        OpenFileExplorer(m_decalPacks[m_lastSelectedTab].DirectoryPath);
    }
    public void OpenFileExplorerFromInput()
    {
        string path = Path.Combine(Application.persistentDataPath, "Decals", m_inputField.text);
        OpenFileExplorer(path);
    }

    private void OpenFileExplorer(string path)
    {
        var platform = Application.platform;
        // Only Windows players and the editor open a file explorer; on other platforms the call
        // does nothing.
        if (platform == RuntimePlatform.WindowsPlayer || platform == RuntimePlatform.WindowsEditor)
        {
            // If the path does not exist, a pack whose name equals the typed text is looked for,
            // and the path is rebuilt as Decals/<that name>.
            if (!Directory.Exists(path) && m_decalPacks != null)
            {
                foreach (var pack in m_decalPacks)
                {
                    if (pack.PackName == m_inputField.text)
                    {
                        path = Path.Combine(Application.persistentDataPath, "Decals", pack.PackName);
                        break;
                    }
                }
            }
            string purePath = path.Replace("/", "\\");
            // Backslashes are required by explorer.exe, and "/select," opens the parent folder
            // with the item highlighted.
            System.Diagnostics.Process.Start("explorer.exe", "/select," + purePath);
        }
    }
    
    //Create new decal 'pack'
    public void ShowDecalCreationWindow()
    {
        m_createDecalWindow.gameObject.SetActive(true);
    }

    //Delete decal pack
    public void DeleteDecalPack()
    {
        // Nothing happens unless the selected index is valid and its folder exists.
        if (m_lastSelectedTab >= m_decalPacks.Count || !Directory.Exists(m_decalPacks[m_lastSelectedTab].DirectoryPath))
        {
            return;
        }
        if (m_decalPacks[m_lastSelectedTab].State == DecalPack.PackState.Subscribed)
        {
            // A subscribed pack is unsubscribed on Steam before its downloaded folder is removed.
            SteamUGC.UnsubscribeItem(new PublishedFileId_t(m_decalPacks[m_lastSelectedTab].Id));
        }
        // The non-recursive Directory.Delete below needs an empty folder, so the files directly
        // inside it are deleted first.
        string[] files = Directory.GetFiles(m_decalPacks[m_lastSelectedTab].DirectoryPath);
        foreach (var file in files)
        {
            File.Delete(file);
        }
        Directory.Delete(m_decalPacks[m_lastSelectedTab].DirectoryPath);
        m_decalPacks.RemoveAt(m_lastSelectedTab);
        // Selecting tab 0 resets m_lastSelectedTab after the removal. RefreshUi below then
        // rebuilds the tabs and selects it again against the new count.
        SelectTab(0);
        m_paintCameraController.ApplySelectedPaintjob();
        m_paintCameraController.RefreshUI();
        RefreshUi();
    }

    //Pass the clicked decal to the callback
    public void SetTexture(RectTransform sender)
    {
        // The clicked button's sibling index selects from the current pack's Decals array, in the
        // same order SelectTab assigned textures to the buttons.
        int index = sender.GetSiblingIndex();
        m_setTextureCallback?.Invoke(m_decalPacks[m_lastSelectedTab].Decals[index]);
        gameObject.SetActive(false);
    }

    //Swap Tabs
    #region SwapTabs
    public void SelectTab(RectTransform sender)
    {
        SelectTab(sender.GetSiblingIndex());
    }
    /// <summary>
    /// Matches the displayed label, including any state suffix. If no tab matches, the current
    /// selection stays as it is.
    /// </summary>
    private void SelectTab(string packName)
    {
        Transform tabParent = m_tab.parent;
        for (int i = 0; i < tabParent.childCount; i++)
        {
            if(tabParent.GetChild(i).GetComponentInChildren<TMPro.TMP_Text>().text == packName)
            {
                SelectTab(i);
                return;
            }
        }
    }
    private void SelectTab(int index)
    {
        // Out-of-range indices fall back to the last pack, or to 0 when the list is empty. With 5
        // packs, index 7 or -1 becomes 4.
        if (index >= m_decalPacks.Count || index < 0)
        {
            index = Math.Max(m_decalPacks.Count - 1, 0);
        }
        m_lastSelectedTab = index;

        // An empty list yields zero decal buttons.
        DecalResource[] textures = m_decalPacks.Count > 0 ? m_decalPacks[m_lastSelectedTab].Decals : Array.Empty<DecalResource>();

        TemplateCollection.Ensure(m_buttonsParent.gameObject, m_button.gameObject, textures.Length, HideFlags.DontSave);
        for (int i = 0; i < textures.Length; i++)
        {
            // A decal whose Resource is not a Texture2D gives its button a null texture.
            m_buttonsParent.GetChild(i).GetComponentInChildren<RoundedRawImage>().texture = textures[i].Resource as Texture2D;
        }

        // Assumes the tab children already match the list, which RefreshUi ensures.
        m_selection.ActiveElement = m_tab.parent.GetChild(m_lastSelectedTab).gameObject;
        // The pack is reloaded after its buttons were drawn from the Decals array it held before
        // the reload.
        ReloadSelectedDecalPack();
        ShowDecalOptionsButtons();
        
    }

    #endregion SwapTabs

    //Create a new decal pack
    public void CreateDecalFolder()
    {
        // The shared Decals root is created before the pack subfolder inside it.
        if (!Directory.Exists(Path.Combine(Application.persistentDataPath, "Decals")))
        {
            Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, "Decals"));
        }

        // Sanitized again here because the click may arrive before Update has stripped the latest
        // input.
        string newName = Regex.Replace(m_inputField.text, m_regExPattern, "");
        m_inputField.text = newName;
        if (!Directory.Exists(Path.Combine(Application.persistentDataPath, "Decals", newName)))
        {
            Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, "Decals", newName));
        }
        GetAllDecalPacks();
        RefreshUi();
        // A new local pack has no label suffix, so its folder name can find its tab.
        SelectTab(newName);
    }

    /// <summary>
    /// An existing .thumb* file in the folder is reused. Otherwise, the first .jpg, .jpeg or .png
    /// in the listing is copied to .thumb.&lt;ext&gt;. A copy taken from a source over 1024 bytes
    /// is shrunk to 512x512, and if that fails, an empty string is returned.
    /// </summary>
    private string GetThumbnail(string directory)
    {
        DirectoryInfo info = new DirectoryInfo(directory);
        FileInfo[] files = info.GetFiles(".thumb*");
        if (files.Length == 0)
        {
            string newThumbnailPath = string.Empty;
            files = info.GetFiles();
            foreach (var file in files)
            {
                if (file.Extension == ".jpg" || file.Extension == ".JPG")
                {
                    newThumbnailPath = Path.Combine(directory, ".thumb.jpg");
                    File.Copy(file.FullName, newThumbnailPath);
                }
                if (file.Extension == ".jpeg" || file.Extension == ".JPEG")
                {
                    newThumbnailPath = Path.Combine(directory, ".thumb.jpeg");
                    File.Copy(file.FullName, newThumbnailPath);
                }
                if (file.Extension == ".png" || file.Extension == ".PNG")
                {
                    newThumbnailPath = Path.Combine(directory, ".thumb.png");
                    File.Copy(file.FullName, newThumbnailPath);
                }
                // Returns on the first image found. A 200 KB "logo.png" becomes ".thumb.png" and
                // is resized because it exceeds 1024 bytes.
                if (newThumbnailPath != string.Empty)
                {
                    if (file.Length > 1024)
                    {
                        if (ResizeThumbnail(newThumbnailPath))
                        {
                            return newThumbnailPath;
                        }
                        return string.Empty;
                    }
                    else
                    {
                        return newThumbnailPath;
                    }
                }
            }
            // Reached only when the folder holds no matching image, giving an empty string.
            return newThumbnailPath;
        }
        return files[0].FullName;
    }

    /// <summary>
    /// Reads the image, deletes the file, decodes the bytes, scales the texture to 512x512, and
    /// writes it back in the format its extension names. Any exception gives false.
    /// </summary>
    private bool ResizeThumbnail(string path)
    {
        if (!File.Exists(path))
        {
            return false;
        }
        try
        {
            string fileExtension = Path.GetExtension(path);
            // The 4x4 size is a placeholder; LoadImage resizes the texture to the decoded image.
            Texture2D oldTexture = new Texture2D(4, 4);
            byte[] oldData = File.ReadAllBytes(path);
            File.Delete(path);
            oldTexture.LoadImage(oldData);
            Resize(oldTexture, 512, 512);
            if (fileExtension == ".jpg" || fileExtension == ".jpeg" || fileExtension == ".JPG" || fileExtension == ".JPEG")
            {
                var data = oldTexture.EncodeToJPG();
                File.WriteAllBytes(path, data);
            }
            if (fileExtension == ".png" || fileExtension == ".PNG")
            {
                var data = oldTexture.EncodeToPNG();
                File.WriteAllBytes(path, data);
            }
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// The texture is stretched onto a temporary render target of the new size on the GPU, then
    /// resized and filled back from that target. Non-square images are distorted to fit the square.
    /// </summary>
    private void Resize(Texture2D texture, int newWidth, int newHeight)
    {
        RenderTexture temporary = RenderTexture.GetTemporary(newWidth, newHeight, 0, RenderTextureFormat.Default, RenderTextureReadWrite.Default);
        // ReadPixels reads from RenderTexture.active, so the temporary target must be active
        // before the blit and readback.
        RenderTexture.active = temporary;
        Graphics.Blit(texture, temporary);
        // Reinitialized without mipmaps at the new size, so ReadPixels can copy the full render
        // target into it.
        texture.Reinitialize(newWidth, newHeight, texture.format, false);
        texture.filterMode = FilterMode.Bilinear;
        texture.ReadPixels(new Rect(Vector2.zero, new Vector2(newWidth, newHeight)), 0, 0);
        texture.Apply();
        RenderTexture.ReleaseTemporary(temporary);
    }
}
