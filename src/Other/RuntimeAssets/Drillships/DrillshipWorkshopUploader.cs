/*
 * Unity UI component that drives a drillship workshop upload. Awake and OnEnable fill the tag
 * toggles, showing only tags allowed by m_allowedTags, and clear the name and description. Update
 * keeps the name field free of characters matching m_regExPattern. StartDrillshipUpload refuses a
 * drillship whose paint uses local decals or that is not deployed. Otherwise it opens the upload
 * window in its waiting state and starts a coroutine that renders a thumbnail and calls
 * DrillshipUploader. OnUploaded switches the window to success or failure and subscribes to the
 * published item.
 */
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Assets.Scripts;
using Steamworks;
using TMPro;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.UI;

public class DrillshipWorkshopUploader : MonoBehaviour
{
    [NotNull] [SerializeField] private RectTransform m_tagsContainer;
    [SerializeField] private GenericItemCollection<ModTags> m_tags;

    [NotNull] [SerializeField] private TMP_InputField m_nameSource;
    [NotNull] [SerializeField] private TMP_InputField m_descriptionSource;

    [NotNull] [SerializeField] private Camera m_thumbnailCamera;
    [NotNull] [SerializeField] private Camera m_guidingCamera;

    [EnumFlag]
    [SerializeField] private ModTags m_allowedTags;

    [Header("Upload window")]
    [NotNull] [SerializeField] private GameObject m_uploadWindow;
    [NotNull] [SerializeField] private GameObject m_uploadSuccessful;
    [NotNull] [SerializeField] private GameObject m_uploadFailed;
    [NotNull] [SerializeField] private GameObject m_waitingForUpload;
    [NotNull] [SerializeField] private GameObject m_confirmButton;
    [NotNull] [SerializeField] private GameObject m_deployText;
    [NotNull] [SerializeField] private GameObject m_localDecalsWarning;

    /// <summary>
    /// The default removes every character that is not an ASCII letter, digit or space.
    /// </summary>
    [SerializeField] private string m_regExPattern = "[^a-zA-Z0-9 ]";
    /// <summary>
    /// The last sanitized name: it is the name sent to the uploader and the value that stops Update
    /// from re-processing text it has just written.
    /// </summary>
    [SerializeField] private string m_uploadName;


    private void Awake()
    {
        m_tags.UpdateHandler = SetTagData;
    }

    private void OnEnable()
    {
        m_nameSource.text = string.Empty;
        m_uploadName = string.Empty;
        m_descriptionSource.text = string.Empty;

        var tagValues = EnumCache<ModTags>.Values;

        m_tags.SetData(tagValues.GetArrayEnumerator());
        m_deployText.SetActive(false);
    }

    private void Update()
    {
        // Runs only when the text differs from the last sanitized name. Typing "Rig#2!" yields
        // "Rig2", which is written back, so the next frame sees equal text and does nothing. Empty
        // or whitespace-only text is left alone.
        if (!m_nameSource.text.IsNullOrWhiteSpace() && m_nameSource.text != m_uploadName)
        {
            m_uploadName = Regex.Replace(m_nameSource.text, m_regExPattern,"");
            m_nameSource.text = m_uploadName;
        }
    }

    public void StartDrillshipUpload()
    {
        var drillShip = GetDrillship();

        // A paint job that uses local decals blocks the upload and shows a warning instead.
        if (drillShip.TryGetComponent<PaintPalette>(out var paint) && PaintjobDownloader.UsesLocalDecals(paint))
        {
            m_localDecalsWarning.SetActive(true);
            return;
        }

        // Only a drillship in TrainState.Deploy is uploaded; otherwise the deploy hint is shown.
        if (drillShip.TryGetComponent(out TrainRuntime drillship) && drillShip.State == TrainState.Deploy)
        {
            // The coroutine runs only up to its first yield here and resumes at the end of the
            // frame, so the window below is already in its waiting state before capture starts.
            StartCoroutine(Upload(drillship));
            m_uploadWindow.SetActive(true);
            m_uploadSuccessful.SetActive(false);
            m_uploadFailed.SetActive(false);
            m_waitingForUpload.SetActive(true);
            m_confirmButton.SetActive(false);
        }
        else
        {
            m_deployText.SetActive(true);
        }
    }

    private Train GetDrillship()
    {
        // Prefers the local player's first drillship crew. With none, it falls back to the first
        // non-null wagon whose crew is on TeamId.Player, and returns null if neither exists.
        TrainCrew ownCrew = Player.Local.AsCrew().Drillships.Count > 0
            ? Player.Local.AsCrew().Drillships[0]
            : null;

        if (ownCrew == null)
        {
            foreach (var wagon in TrainWagons.Instances)
            {
                if (wagon == null)
                    continue;

                var instance = wagon;
                if (instance.Crew.Team.TeamId == TeamId.Player)
                {
                    return instance.Train;
                }
            }
        }
        else
        {
            return ownCrew.GetComponent<Train>();
        }

        return null;
    }

    private string[] GetTags()
    {
        List<string> tags = new List<string>();
        // Child 0 is skipped, and child i maps to EnumCache<ModTags>.Names[i - 1]. The children
        // after the first must therefore follow enum order one to one; hidden, disallowed toggles
        // keep their slot.
        for (int i = 1; i < m_tagsContainer.childCount; i++)
        {
            if (m_tagsContainer.GetChild(i).TryGetComponent<Toggle>(out var toggle))
            {
                if (toggle.isOn)
                {
                    tags.Add(EnumCache<ModTags>.Names[i - 1]);
                }
            }
        }

        return tags.ToArray();
    }

    private System.Collections.IEnumerator Upload(TrainRuntime drillship)
    {
        yield return new WaitForEndOfFrame();

        Texture2D t = new Texture2D(512, 512, TextureFormat.RGB24, false);

        RenderTexture renderTexture = new RenderTexture(512, 512, 24);

        try
        {
            renderTexture.Create();

            // The thumbnail camera copies the guiding camera's pose, so the image shows what the
            // guiding view frames.
            m_thumbnailCamera.transform.position = m_guidingCamera.transform.position;
            m_thumbnailCamera.transform.rotation = m_guidingCamera.transform.rotation;

            m_thumbnailCamera.targetTexture = renderTexture;
            m_thumbnailCamera.Render();

            RenderTexture.active = renderTexture;
            // Copies the whole 512 by 512 active render texture into t; Apply commits it before
            // UploadDrillship encodes t to PNG.
            t.ReadPixels(new Rect(0, 0, renderTexture.width, renderTexture.height), 0, 0, false);
            t.Apply();

            DrillshipUploader.UploadDrillship(drillship, m_uploadName, m_descriptionSource.text, GetTags(), t,
                info => OnUploaded(info));
        }
        finally
        {
            // Runs even if the upload call throws, so the camera no longer targets the released
            // texture and no render texture stays active.
            m_thumbnailCamera.targetTexture = null;
            RenderTexture.active = null;
            renderTexture.Release();
        }
    }

    private void OnUploaded(LocalMods.UpdateInfo info)
    {
        if (info.Result.m_eResult == EResult.k_EResultOK)
        {
            var publishedFile = info.Upload.ItemId;
            // A zero item id means the upload did not report one; the id is then parsed from the
            // text of the first ".workshop" file in the content folder.
            if (publishedFile == 0)
            {
                var dir = new DirectoryInfo(info.Upload.ContentPath);
                foreach (var file in dir.GetFiles())
                {
                    if (file.Name.EndsWith(".workshop"))
                    {
                        publishedFile = ulong.Parse(File.ReadAllText(file.FullName));
                        break;
                    }
                }
            }

            // Subscribes the current Steam user to the published item; skipped when no id was
            // found.
            if (publishedFile != 0)
                SteamUGC.SubscribeItem(new PublishedFileId_t(publishedFile));

            m_uploadSuccessful.SetActive(true);
            m_uploadFailed.SetActive(false);
            m_waitingForUpload.SetActive(false);
            m_confirmButton.SetActive(true);
        }
        else
        {
            m_uploadSuccessful.SetActive(false);
            m_uploadFailed.SetActive(true);
            m_waitingForUpload.SetActive(false);
            m_confirmButton.SetActive(true);
        }
    }

    private void SetTagData(GenericItemElement component, ModTags data)
    {
        // A tag is shown only if it is non-zero and all its bits are in m_allowedTags. With
        // allowed = A|B, the tag A passes because (A|B) & A == A, while a value A|C is hidden.
        // Zero is excluded explicitly, because 0 & anything == 0 would always pass.
        var dataAllowed = data != 0 && (m_allowedTags & data) == data;

        component.gameObject.SetActive(dataAllowed);

        if (dataAllowed)
        {
            var tmpText = component.transform.GetComponentInChildren<TMP_Text>();
            if (tmpText != null)
            {
                tmpText.text = data.GetName();
            }
        }
    }
}
