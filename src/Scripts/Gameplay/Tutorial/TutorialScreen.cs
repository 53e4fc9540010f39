/*
 * Shows a queue of pending tutorials one at a time. AddTutorial appends to an ordered set, and
 * UpdateDataAndUi draws the first entry's title, text and either its images or its video, closing
 * the screen when the queue is empty. ConfirmCurrentTutorial marks the shown tutorial visited on
 * the local player's PlayerHelp and removes it, which moves on to the next one. The video plays
 * into a RenderTexture created on demand and released in OnDisable. The fade effect's length is
 * tied to the clip, so Update can loop the clip each time the fade finishes.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Experimental.Rendering;
using UnityEngine.UI;
using UnityEngine.Video;

public class TutorialScreen : UiScreen, ILocalizable
{
    [NotNull, SerializeField] private TMP_Text m_title;
    [NotNull, SerializeField] private TMP_Text m_text;
    [NotNull, SerializeField] private GameObject m_imageContainer;

    [SerializeField] private ItemCollection<Sprite, SpriteItemUi> m_images;

    [NotNull, SerializeField] private VideoPlayer m_videoPlayer;
    [NotNull, SerializeField] private RawImage m_rawImageForVideo;
    [NotNull, SerializeField] private UiFadeEffect m_fadeEffectForVideo;
    /// <summary>
    /// Width and height of the RenderTexture the video player draws into; it is created without a
    /// depth buffer.
    /// </summary>
    [SerializeField] private Vector2I m_renderTextureSize = new Vector2I(1024, 512);

    /// <summary>
    /// Used in sidescreen
    /// </summary>
    [NotNull, SerializeField] private TMP_Text m_pending;
    /// <summary>
    /// {0} will be replaced with the number of tutorials pending
    /// </summary>
    [SerializeField, LocalizedStringFormat("tutorial.sidescreen.pendingText", "Pending tutorials text in tutorial sidebar")]
    private LocalizedString m_pendingText;
    /// <summary>
    /// When set, each newly added tutorial is moved to the front and becomes the one displayed.
    /// </summary>
    [SerializeField, Tooltip("Inverts the order of addition of the new tutorials")] private bool m_newestTutorialsFirst;

    private SidescreenTutorial m_currentTutorial;
    /// <summary>
    /// The first entry in this order is the one displayed; m_currentTutorial records which entry is
    /// on screen so an unchanged first entry is not redrawn.
    /// </summary>
    private OrderedHashSet<SidescreenTutorial> m_displayedTutorials = new OrderedHashSet<SidescreenTutorial>(4);
    private RenderTexture m_videoTexture;
    private PlayerHelp m_playerHelp;

    private void Awake()
    {
        LocalizationManager.Localize(this);
    }

    private void OnEnable()
    {
        // Passing true skips the active check, so the first queued tutorial is drawn as the screen
        // opens.
        UpdateDataAndUi(true);
    }

    private void OnDisable()
    {
        ReleaseVideoTexture();
    }

    private void Update()
    {
        // While a video is showing, the texture is recreated if it was released. Once the fade has
        // disabled itself at its end, the clip and the fade restart together, which loops
        // playback.
        if(m_videoPlayer.gameObject.activeInHierarchy)
        {
            EnsureVideoTexture();

            if(!m_fadeEffectForVideo.enabled)
            {
                m_videoPlayer.Stop();
                m_videoPlayer.Play();
                m_fadeEffectForVideo.Restart();
            }
        }
    }

    public void AddTutorial(SidescreenTutorial tutorial)
    {
        m_displayedTutorials.Add(tutorial);

        if(m_newestTutorialsFirst)
            m_displayedTutorials.MoveFirst(tutorial);

        // If the screen is inactive, this only clears m_currentTutorial, so the next OnEnable
        // draws the queue in full.
        UpdateDataAndUi(false);
    }

    public bool HasTutorials()
    {
        return m_displayedTutorials.Count > 0;
    }

    public void ConfirmCurrentTutorial()
    {
        // Does nothing when no tutorial is on screen or the local player's PlayerHelp can't be
        // obtained; the tutorial asset's name is what gets recorded as visited.
        if(m_currentTutorial != null && Player.Local.TryCacheComponentSafe(ref m_playerHelp))
        {
            m_playerHelp.SetVisited(m_currentTutorial.name);
            m_displayedTutorials.Remove(m_currentTutorial);
            UpdateDataAndUi();
        }
    }

    public void SwitchToArchive()
    {
        // Opens the first queued tutorial's help page if it has one, otherwise the general help
        // window, and closes this screen either way.
        if(m_displayedTutorials.TryGetFirst(out var tutorial) && !string.IsNullOrEmpty(tutorial.HelpPageId))
            Help.OpenPage(tutorial.HelpPageId);
        else
            GameWindowManager.Instance.Open(GameWindows.Help);

        base.CloseScreen();
    }

    private void UpdateDataAndUi(bool calledFromOnEnable = false)
    {
        // When inactive, the cached tutorial is cleared so everything is redrawn the next time the
        // screen is enabled.
        if(!calledFromOnEnable && !this.isActiveAndEnabled)
        {
            m_currentTutorial = null;
            return;
        }

        if(!HasTutorials())
        {
            m_currentTutorial = null;
            CloseScreen();
            return;
        }

        // The pending label counts the tutorials waiting behind the one shown; for example, 3
        // queued shows 2. With only one queued, the label is hidden.
        if(m_displayedTutorials.Count > 1)
        {
            m_pending.gameObject.SetActive(true);
            m_pending.SetTextFormat(m_pendingText.GetEditorSafeText(), m_displayedTutorials.Count - 1);
        }
        else
        {
            m_pending.gameObject.SetActive(false);
        }

        // The result can be ignored because HasTutorials has already confirmed there is at least
        // one entry.
        m_displayedTutorials.TryGetFirst(out var tutorial);

        if(m_currentTutorial != tutorial)
        {
            m_title.SetTextValue(tutorial.Title.GetEditorSafeText());
            m_text.SetTextValue(tutorial.Text.GetEditorSafeText());

            // Images take precedence over video; a tutorial with neither hides both areas and
            // shows only its text.
            if(tutorial.Images.Length > 0)
            {
                m_imageContainer.SetActive(true);
                m_videoPlayer.gameObject.SetActive(false);
                m_images.SetData(ArrayHelper.GetArrayEnumerator(tutorial.Images));
            }
            else if(tutorial.Video != null)
            {
                EnsureVideoTexture();
                m_imageContainer.SetActive(false);
                // Setting TotalDuration stretches the fade's hold phase so that fade-in plus hold
                // plus fade-out equals the clip length; Update relies on this to restart the clip
                // when the fade ends.
                m_fadeEffectForVideo.TotalDuration = (float)tutorial.Video.length;
                m_fadeEffectForVideo.Restart();
                m_videoPlayer.gameObject.SetActive(true);
                m_videoPlayer.Stop();
                m_videoPlayer.clip = tutorial.Video;
                m_videoPlayer.Play();
            }
            else
            {
                m_imageContainer.SetActive(false);
                m_videoPlayer.gameObject.SetActive(false);
            }

            m_currentTutorial = tutorial;
        }
    }

    private void EnsureVideoTexture()
    {
        // The RenderTexture object survives Release, so re-enabling only recreates its GPU storage
        // and binds it again to the player and the raw image.
        if(m_videoTexture == null)
            m_videoTexture = new RenderTexture(m_renderTextureSize.x, m_renderTextureSize.y, 0, DefaultFormat.LDR);

        if(!m_videoTexture.IsCreated())
        {
            m_videoTexture.Create();
            m_videoPlayer.targetTexture = m_videoTexture;
            m_rawImageForVideo.texture = m_videoTexture;
        }
    }

    private void ReleaseVideoTexture()
    {
        if(m_videoTexture != null && m_videoTexture.IsCreated())
            m_videoTexture.Release();
    }

    void ILocalizable.Localize(LocalizationProcessor handler)
    {
        handler.Process(ref m_pendingText);
    }
}
