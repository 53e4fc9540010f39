/*
 * Runs the paint editor for a deployed drillship: a camera that orbits or looks around camera
 * locations on each wagon, controls that edit the active pattern's coating and decals, painting
 * and decal placement by pointer raycast, undo history, and saving, loading, deleting and Workshop
 * upload of paintjobs. Awake binds the coating and decal controls to write into ActivePattern or
 * ActiveDecal by reference, and most then call ApplyCoating or ApplyDecal, which dirty and
 * re-apply the palette and may record undo. Update re-resolves the drillship, finishes pending
 * saves once a thumbnail exists, moves the camera and flushes deferred undo.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Steamworks;
using TMPro;
using Unity.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;
using Mathf = UnityEngine.Mathf;
using RawImage = UnityEngine.UI.RawImage;
using Slider = UnityEngine.UI.Slider;
using Time = UnityEngine.Time;
using Toggle = UnityEngine.UI.Toggle;

/// <summary>
/// Controls the paint editor camera, which orbits around camera locations, and applies paint and decals.
/// </summary>
public partial class PaintCameraController : MonoBehaviour, IScrollHandler, IPointerMoveHandler, IPointerDownHandler, IPointerUpHandler
{
    /// <summary>
    /// Inserted into the Workshop page address that OpenWorkshopOverlay opens, either in the Steam
    /// overlay or in the system browser.
    /// </summary>
    const string WorkshopAppId = "STEAM_APP_ID";

    /// <summary>
    /// Color that AddColorRow and AddColor append or insert when the coating grid grows, and the
    /// fallback EditColor passes to ArrayHelper.At when the clicked index has no color.
    /// </summary>
    [SerializeField]
    [Tooltip("Default color when adding a new color")]
    Color m_defaultColor = new Color(0.25f, 0.25f, 0.25f, 1);
    /// <summary>
    /// Color that AddDecalColor appends to the active decal's gradient, and the fallback
    /// EditDecalColor uses as the picker's start value when the index has no entry.
    /// </summary>
    [SerializeField]
    [Tooltip("Default color when adding a new color")]
    Color m_defaultDecalColor = new Color(1f, 1f, 1f, 1);
    /// <summary>
    /// Template for AddDecal, which appends a Clone of this value rather than the field itself; it
    /// starts with full overlay and a 180 cutoff angle.
    /// </summary>
    [SerializeField]
    [Tooltip("Default color when adding a new color")]
    PaintDecal m_defaultDecal = new PaintDecal(new Color(1f, 1f, 1f, 1)) { Overlay = 1f, CutoffAngle = 180 };

    /// <summary>
    /// Update enables the CharacterController only when this is true and developer mode is off;
    /// OrbitCamera then moves through CharacterController.Move, otherwise it shifts the transform
    /// directly.
    /// </summary>
    [Header("Camera settings")]
    [SerializeField]
    [FormerlySerializedAs("DetectCollisions")]
    bool m_detectCollisions = true;
    /// <summary>
    /// Distance change per unit of scroll in OnScroll; the scroll delta is negated, so scrolling up
    /// (positive y) shortens the orbit distance.
    /// </summary>
    [SerializeField]
    [FormerlySerializedAs("ZoomSpeed")]
    float m_zoomSpeed = 1.2f;
    /// <summary>
    /// Multiplies pointer delta in OnPointerMove and the per-frame stick rotation in
    /// HandleGlobalInput before azimuth and elevation are clamped to Limits.
    /// </summary>
    [SerializeField]
    [FormerlySerializedAs("Sensitivity")]
    float m_sensitivity = 5.0f;
    /// <summary>
    /// Azimuth in degrees that UpdateCamera uses to orbit the wagon's grid center while no camera
    /// location is selected.
    /// </summary>
    [SerializeField]
    [Tooltip("Default azimuth when segment has no camera locations")]
    float m_defaultAzimuth = 90.0f;
    /// <summary>
    /// Elevation in degrees that SelectLocation takes when it resets rotation with no selected
    /// location.
    /// </summary>
    [SerializeField]
    [Tooltip("Default elevation when segment has no camera locations")]
    float m_defaultElevation = -30.0f;

    /// <summary>
    /// Returned by Limits when no location is selected, so scroll and rotation clamps still have
    /// bounds.
    /// </summary>
    [SerializeField]
    [Tooltip("Default limits when segment has no camera locations")]
    PaintCameraLimits m_defaultLimits = PaintCameraLimits.DefaultOrbit;

    /// <summary>
    /// Near end of the zoom toggle in HandleGlobalInput, which switches m_distance between this
    /// value and m_defaultDistance.
    /// </summary>
    [SerializeField]
    [Tooltip("Close zoom distance")]
    float m_zoomInDistance = 10;

    /// <summary>
    /// Gate for HandleGlobalInput: Update reads the shortcut actions below only while this
    /// component reports input.
    /// </summary>
    [Attributes.NotNull][SerializeField] InputComponent m_uiInput = null;
    [Attributes.NotNull][SerializeField] InputActionReference m_move = null;
    [Attributes.NotNull][SerializeField] InputActionReference m_rotate = null;
    [Attributes.NotNull][SerializeField] InputActionReference m_zoom = null;
    [Attributes.NotNull][SerializeField] InputActionReference m_undo = null;
    [Attributes.NotNull][SerializeField] InputActionReference m_redo = null;
    [Attributes.NotNull][SerializeField] InputActionReference m_controllerUndo = null;
    [Attributes.NotNull][SerializeField] InputActionReference m_controllerRedo = null;
    [Attributes.NotNull][SerializeField] InputActionReference m_help = null;
    [Attributes.NotNull][SerializeField] InputActionReference m_cancel = null;
    [Attributes.NotNull][SerializeField] InputActionReference m_advanced = null;
    /// <summary>
    /// Current orbit radius. Awake copies its inspector value into m_defaultDistance, which
    /// ResetCamera and the zoom toggle return to.
    /// </summary>
    [Header("Runtime data")]
    [SerializeField]
    [FormerlySerializedAs("Distance")]
    float m_distance = 30.0f;

    /// <summary>
    /// Names that may not be saved. RefreshPaintjobButtons disables saving while the name field
    /// equals one of them exactly, using List.Contains with ordinary case-sensitive string
    /// equality.
    /// </summary>
    [SerializeField] List<string> m_forbiddenNames = new List<string>() { "Default" };

    /// <summary>
    /// Entries shown in the paintjob picker, rebuilt by GetAvailablePaintjobs in this order:
    /// packaged folders, local saves, then subscribed Workshop items. m_selectedPaintjobIndex
    /// indexes this list.
    /// </summary>
    List<StoredPalette> m_availablePaintPalettes = new List<StoredPalette>();
    /// <summary>
    /// Camera used for pointer raycasts; Update and OnEnable hide its object while no usable
    /// drillship is found.
    /// </summary>
    [Attributes.NotNull][SerializeField] Camera m_camera = null;
    [Attributes.NotNull][SerializeField] GameObject m_ui = null;
    [Attributes.NotNull][SerializeField] GameObject m_helpUi = null;
    [Attributes.NotNull][SerializeField] CharacterController m_controller = null;
    [Attributes.NotNull][SerializeField][FormerlySerializedAs("m_pickerUi")]
    ColorPickerUI m_colorPickerUi = null;
    [Attributes.NotNull][SerializeField]
    TexturePickerUI m_texturePickerUi = null;
    [Attributes.NotNull][SerializeField]
    CustomTexturePickerUI m_customTexturePickerUi = null;
    [Attributes.NotNull][SerializeField] GameObject m_advancedMode = null;
    [Attributes.NotNull][SerializeField] Button m_undoButton = null;
    [Attributes.NotNull][SerializeField] Button m_redoButton = null;

    /// <summary>
    /// Scratch target that ActiveDecal returns when no real decal is selected, so control callbacks
    /// write here instead of indexing out of range; the empty gradient makes the color panel show
    /// no entries.
    /// </summary>
    PaintDecal m_tmpDecal = new PaintDecal()
    {
        Gradient = new Color[0]
    };

    /// <summary>
    /// Scratch target that ActivePattern returns when m_selectedPattern is out of range; its empty
    /// colors and widths arrays let the coating color refresh build zero rows.
    /// </summary>
    PaintPalette.Pattern m_tmpPattern = new PaintPalette.Pattern()
    {
        Coating = new PaintCoating()
        {
            Color = new PaintGradient2d()
            {
                Colors = new Color[0],
                Widths = new int[0]
            }
        }
    };

    /// <summary>
    /// Index of the wagon being edited; SetSegment wraps it into the wagon range before
    /// UpdateSegment reads it.
    /// </summary>
    [FormerlySerializedAs("SegmentIndex")]
    [SerializeField] int m_segmentIndex = 0;
    /// <summary>
    /// Index into m_palette.Patterns; RefreshPaletteUI lowers it when the pattern list shrinks, and
    /// it is cast to a byte when painting.
    /// </summary>
    [FormerlySerializedAs("SelectedPattern")]
    [SerializeField] int m_selectedPattern = 0;
    /// <summary>
    /// Index into the active pattern's Decals; ApplyDecal also uses it as the bit position in the
    /// decal dirty mask.
    /// </summary>
    [FormerlySerializedAs("SelectedDecal")]
    [SerializeField] int m_selectedDecal = 0;

    [Header("Camera UI")]
    [Attributes.NotNull][SerializeField] Transform m_locationContainer = null;

    /// <summary>
    /// Camera locations found under the current wagon, sorted by SortOrder; outside advanced mode
    /// SelectLocation only ever uses element 0.
    /// </summary>
    List<PaintCameraLocation> m_cameraLocations = new List<PaintCameraLocation>();

    /// <summary>
    /// Current camera anchor. While it is null, UpdateCamera orbits the wagon's grid center and
    /// Limits falls back to m_defaultLimits.
    /// </summary>
    PaintCameraLocation m_selectedLocation = null;

    [Header("Workshop paintjobs")]
    [Attributes.NotNull][SerializeField] TMP_InputField m_paintjobNameSource = null;
    /// <summary>
    /// RefreshUI uses child 1 as the template and draws paintjob i on child i + 1, which is why
    /// SelectPaintJob subtracts one from the clicked sibling index.
    /// </summary>
    [Attributes.NotNull][SerializeField] Transform m_availablePaintJobContainer = null;
    /// <summary>
    /// One child per palette pattern; a child's sibling index is the pattern index that
    /// SelectPattern(RectTransform) reads.
    /// </summary>
    [Attributes.NotNull][SerializeField] Transform m_patternContainer = null;
    /// <summary>
    /// MakeThumbnail copies the guiding camera's position and rotation onto this camera and renders
    /// it into a 512 by 512 texture.
    /// </summary>
    [Attributes.NotNull][SerializeField] Camera m_thumbnailCamera = null;
    [Attributes.NotNull][SerializeField] Camera m_guidingCamera = null;
    [Attributes.NotNull][SerializeField] GameObject m_rewritePaintjobConfirmation = null;
    [Attributes.NotNull][SerializeField] GameObject m_uploadingWindow = null;
    [Attributes.NotNull][SerializeField] GameObject m_isUploadingText = null;
    [Attributes.NotNull][SerializeField] GameObject m_finishedUploadingText = null;
    [Attributes.NotNull][SerializeField] GameObject m_couldNotFinishUploadingText = null;
    [Attributes.NotNull][SerializeField] GameObject m_uploadFinishedConfirmButton = null;
    [Attributes.NotNull][SerializeField] GameObject m_paintjobUsesLocalDecalsWindow = null;
    [Attributes.NotNull][SerializeField] UnityEngine.UI.Button m_savePaintjobButton = null;
    [Attributes.NotNull][SerializeField] UnityEngine.UI.Button m_deletePaintjobButton = null;
    [Attributes.NotNull][SerializeField] UnityEngine.UI.Button m_uploadPaintjobButton = null;

    /// <summary>
    /// -1 means no paintjob is chosen, as set by SetUpPaintjobs; 0 is treated as the packaged
    /// default, which cannot be deleted or uploaded and loads from the Default folder.
    /// </summary>
    int m_selectedPaintjobIndex = 0;

    [Header("Coating")]
    [Attributes.NotNull][SerializeField][FormerlySerializedAs("m_paintColorRowContainer")] Transform m_coatingColorRowContainer = null;
    [Attributes.NotNull][SerializeField] Button m_coatingColorAddButton = null;
    [Attributes.NotNull][SerializeField] Button m_coatingColorAddRowButton = null;
    [Attributes.NotNull][SerializeField] Button m_coatingColorRemoveButton = null;
    [Attributes.NotNull][SerializeField] Button m_coatingColorRemoveRowButton = null;
    [Attributes.NotNull][SerializeField] Toggle m_gradient = null;
    [Attributes.NotNull][SerializeField] TMP_InputField m_tag = null;
    [Attributes.NotNull][SerializeField] TMP_Dropdown m_wrapX = null;
    [Attributes.NotNull][SerializeField] TMP_Dropdown m_wrapY = null;
    [Attributes.NotNull][SerializeField] PullSlider m_tilingX = null;
    [Attributes.NotNull][SerializeField] PullSlider m_tilingY = null;
    [Attributes.NotNull][SerializeField] PullSlider m_offsetX = null;
    [Attributes.NotNull][SerializeField] PullSlider m_offsetY = null;
    [Attributes.NotNull][SerializeField] PullSlider m_skew0X = null;
    [Attributes.NotNull][SerializeField] PullSlider m_skew0Y = null;
    [Attributes.NotNull][SerializeField] PullSlider m_skew1X = null;
    [Attributes.NotNull][SerializeField] PullSlider m_skew1Y = null;
    [Attributes.NotNull][SerializeField] PullSlider m_rotationX = null;
    [Attributes.NotNull][SerializeField] PullSlider m_rotationY = null;
    [Attributes.NotNull][SerializeField] PullSlider m_rotationZ = null;
    [Attributes.NotNull][SerializeField] PullSlider m_perspectiveX = null;
    [Attributes.NotNull][SerializeField] PullSlider m_perspectiveY = null;
    [Attributes.NotNull][SerializeField] PullSlider m_perspectiveZ = null;
    [Attributes.NotNull][SerializeField] Slider m_hueThreshold = null;

    [Header("Decals")]
    [Attributes.NotNull][SerializeField] Transform m_decalSelectionContainer = null;
    /// <summary>
    /// RefreshDecalUI makes this group non-interactable whenever HasActiveDecal is false, so
    /// settings cannot be edited into the scratch decal from the UI.
    /// </summary>
    [Attributes.NotNull][SerializeField] CanvasGroup m_decalEditGroup = null;
    [Attributes.NotNull][SerializeField] Button m_decalAddButton = null;
    [Attributes.NotNull][SerializeField] Button m_decalRemoveButton = null;
    [Attributes.NotNull][SerializeField] Button m_decalColorAddButton = null;
    [Attributes.NotNull][SerializeField] Button m_decalColorRemoveButton = null;
    [Attributes.NotNull][SerializeField] Transform m_decalColorContainer = null;
    [Attributes.NotNull][SerializeField] Toggle m_decalLayerExterior = null;
    [Attributes.NotNull][SerializeField] Toggle m_decalLayerInterior = null;
    [Attributes.NotNull][SerializeField] Toggle m_decalLayerGuts = null;
    [Attributes.NotNull][SerializeField] Toggle m_decalLayerDrill = null;
    [Attributes.NotNull][SerializeField] Toggle m_decalLayerHull = null;
    [Attributes.NotNull][SerializeField] Toggle m_decalLayerWings = null;
    [Attributes.NotNull][SerializeField] PullSlider m_decalPositionX = null;
    [Attributes.NotNull][SerializeField] PullSlider m_decalPositionY = null;
    [Attributes.NotNull][SerializeField] PullSlider m_decalPositionZ = null;
    [Attributes.NotNull][SerializeField] PullSlider m_decalRotationX = null;
    [Attributes.NotNull][SerializeField] PullSlider m_decalRotationY = null;
    [Attributes.NotNull][SerializeField] PullSlider m_decalRotationZ = null;
    [Attributes.NotNull][SerializeField] PullSlider m_decalScaleX = null;
    [Attributes.NotNull][SerializeField] PullSlider m_decalScaleY = null;
    [Attributes.NotNull][SerializeField] PullSlider m_decalScaleZ = null;
    [Attributes.NotNull][SerializeField] PullSlider m_decalSkewX = null;
    [Attributes.NotNull][SerializeField] PullSlider m_decalSkewY = null;
    [Attributes.NotNull][SerializeField] PullSlider m_decalWrapX = null;
    [Attributes.NotNull][SerializeField] PullSlider m_decalWrapY = null;
    [Attributes.NotNull][SerializeField] Slider m_decalCutoff = null;
    [Attributes.NotNull][SerializeField] Slider m_decalOverlay = null;
    [Attributes.NotNull][SerializeField] PullSlider m_decalGradientPosition = null;
    [Attributes.NotNull][SerializeField] PullSlider m_decalGradientRotation = null;
    [Attributes.NotNull][SerializeField] PullSlider m_decalGradientScale = null;

    [Header("Paint application")]
    [Attributes.NotNull][SerializeField] Toggle m_applyTab = null;
    /// <summary>
    /// The exterior, interior and guts toggles combine into ActivePaintLayers, the layer mask used
    /// when a click paints a grid module.
    /// </summary>
    [Attributes.NotNull][SerializeField] Toggle m_exterior = null;
    [Attributes.NotNull][SerializeField] Toggle m_interior = null;
    [Attributes.NotNull][SerializeField] Toggle m_guts = null;

    //Other state
    private float m_defaultDistance;
    /// <summary>
    /// Yaw offset in degrees added to the location's own azimuth; reset to zero on a rotation reset
    /// and clamped to the effective azimuth range of Limits.
    /// </summary>
    private float m_localAzimuth = 0.0f;
    /// <summary>
    /// Absolute elevation in degrees: FpsCamera and OrbitCamera replace the location's elevation
    /// with it instead of adding to it.
    /// </summary>
    private float m_globalElevation = 0.0f;
    /// <summary>
    /// Set by a right press on this object and cleared on right release; OnPointerMove rotates only
    /// while it is set and the right button is still held.
    /// </summary>
    private bool m_rotating = false;
    /// <summary>
    /// Decal drag state: set when a left press placed a decal, cleared on release or when the
    /// button or decal placement mode is no longer active during a move.
    /// </summary>
    private bool m_moving = false;
    /// <summary>
    /// Paint drag state: set when a left press painted something, cleared on release or when the
    /// button or apply mode is no longer active during a move.
    /// </summary>
    private bool m_painting = false;

    private TrainWagons m_wagons = null;
    /// <summary>
    /// Wagon last handled by UpdateSegment; a different wagon at m_segmentIndex triggers a reload
    /// of camera locations.
    /// </summary>
    private Wagon m_segment = null;
    /// <summary>
    /// Palette being edited. UpdateTargetDrillship writes the drillship's component into it through
    /// the out argument whenever it reaches that check, which replaces a value set by
    /// SetPreviewPalette.
    /// </summary>
    public PaintPalette m_palette;

    /// <summary>
    /// Range checks behind ActivePattern and ActiveDecal; a decal counts as active only when its
    /// pattern does.
    /// </summary>
    bool HasActivePattern => m_selectedPattern >= 0 && m_selectedPattern < m_palette.Patterns.Count;
    bool HasActiveDecal => HasActivePattern && m_selectedDecal >= 0 && m_selectedDecal < m_palette[m_selectedPattern].Decals.Length;

    /// <summary>
    /// Both properties return references, so callers assign fields in place in the palette's
    /// storage; out-of-range selections return the scratch fields, where edits have no effect on
    /// the palette.
    /// </summary>
    ref PaintPalette.Pattern ActivePattern => ref HasActivePattern ? ref m_palette[m_selectedPattern] : ref m_tmpPattern;
    ref PaintDecal ActiveDecal => ref HasActiveDecal ? ref ActivePattern.Decals[m_selectedDecal] : ref m_tmpDecal;

    /// <summary>
    /// UpdateTargetDrillship treats a null value as no target, which keeps the camera hidden.
    /// </summary>
    public TrainWagons Drillship
    {
        get => m_wagons;
        set => m_wagons = value;
    }

    /// <summary>
    /// Setting goes through SetSegment, so the stored index is wrapped and locations are reloaded.
    /// </summary>
    public int SegmentIndex
    {
        get => m_segmentIndex;
        set => SetSegment(value);
    }

    /// <summary>
    /// OnPointerDown and OnPointerMove place decals only while the decal list is shown and neither
    /// picker is open.
    /// </summary>
    public bool IsDecalPlacementActive => m_decalSelectionContainer.gameObject.activeInHierarchy && !m_colorPickerUi.gameObject.activeInHierarchy && !m_texturePickerUi.gameObject.activeInHierarchy;

    /// <summary>
    /// Painting by pointer needs the apply tab active and on, with both pickers closed.
    /// </summary>
    public bool IsApplyPaintActive => m_applyTab.isActiveAndEnabled && m_applyTab.isOn && !m_colorPickerUi.gameObject.activeInHierarchy && !m_texturePickerUi.gameObject.activeInHierarchy;

    /// <summary>
    /// Bounds for scroll distance, azimuth and elevation, taken from the selected location when
    /// there is one.
    /// </summary>
    public PaintCameraLimits Limits => m_selectedLocation != null ? m_selectedLocation.Limits : m_defaultLimits;

    /// <summary>
    /// Bitwise OR of the layers whose toggles are on: exterior and guts on gives Exterior | Guts,
    /// and all off gives 0.
    /// </summary>
    public PaintDecalLayer ActivePaintLayers => (m_exterior.isOn ? PaintDecalLayer.Exterior : 0) |
                (m_interior.isOn ? PaintDecalLayer.Interior : 0) |
                (m_guts.isOn ? PaintDecalLayer.Guts : 0);

    /// <summary>
    /// Legacy Input check of the left, right and middle buttons; RecordPatternUndo defers recording
    /// while any is held.
    /// </summary>
    bool IsMousePressed => Input.GetMouseButton(0) || Input.GetMouseButton(1) || Input.GetMouseButton(2);

    /// <summary>
    /// Set when RecordPatternUndo deferred a record; Update retries each frame and sends client
    /// changes once a retry records a new state.
    /// </summary>
    bool m_recordUndoPending;

    /// <summary>
    /// Save and rewrite requests stay pending until MakeThumbnail has filled m_thumbnail at the end
    /// of a frame; Update then completes them and clears both the flag and the texture.
    /// </summary>
    bool m_storePaintjob = false;
    bool m_rewritePaintjob = false;

    /// <summary>
    /// Set by OpenWorkshopOverlay; Update clears it and refreshes subscriptions once
    /// SteamUtils.IsOverlayEnabled returns false.
    /// </summary>
    bool m_overlayOpened = false;

    /// <summary>
    /// Filled by MakeThumbnail; its becoming non-null is what lets Update finish a pending save or
    /// rewrite.
    /// </summary>
    Texture2D m_thumbnail;

    PaintjobDownloader m_paintjobDownloader;

    /// <summary>
    /// Gets a value indicating whether pattern removal is activated.
    /// </summary>
    public bool IsDeleteModifierPressed => Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);

    /// <summary>
    /// Gets a value indicating whether module paint grouping is activated.
    /// </summary>
    public bool IsPaintGroupModifierPressed => Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);

    /// <summary>
    /// Reads the stored entry at m_selectedPattern - 1 and reports whether its Workshop id is
    /// nonzero; an index below zero or past the end of the list gives false.
    /// </summary>
    public bool HasWorkshopId
    {
        get
        {
            if (m_availablePaintPalettes.Count <= m_selectedPattern - 1 || m_selectedPattern - 1 < 0)
                return false;
            return m_availablePaintPalettes[m_selectedPattern - 1].WorkshopId != 0UL;
        }
    }

    /// <summary>
    /// Same lookup as HasWorkshopId, true when that entry's owner id equals the local Steam user
    /// id.
    /// </summary>
    public bool HasAuthority
    {
        get
        {
            if (m_availablePaintPalettes.Count <= m_selectedPattern - 1 || m_selectedPattern - 1 < 0)
                return false;
            return m_availablePaintPalettes[m_selectedPattern - 1].AuthorityId == Steam.SteamUserId;
        }
    }

    /// <summary>
    /// Undo and redo states; each holds the selected indices, the serialized active pattern and a
    /// saved copy of every paint segment under the palette.
    /// </summary>
    History<PaintUndoState> m_history = new History<PaintUndoState>(32);
    /// <summary>
    /// Turned off while the settings refresh methods write into controls, so listeners fired during
    /// a refresh cannot add history entries.
    /// </summary>
    bool m_allowRecordUndo = true;

    /// <summary>
    /// Listeners are added once here. Each evaluates ActivePattern or ActiveDecal when the event
    /// fires, so it always edits whatever is selected at that moment rather than what was selected
    /// at startup.
    /// </summary>
    void Awake()
    {
        m_defaultDistance = m_distance;

        m_paintjobDownloader = new PaintjobDownloader();
        PaintjobDownloader.EnsurePathToPaintjobs();

        // coating
        m_gradient.onValueChanged.AddListener((value) =>
        {
            // Coating edits go through ApplyCoating, which dirties the coating with a decal mask
            // of 0.
            ActivePattern.Coating.Gradient = value;
            ApplyCoating();
        });
        m_tag.onValueChanged.AddListener((value) =>
        {
            // Each keystroke updates the tag and the pattern labels, but undo is recorded only on
            // end edit, so typing a whole name yields one history entry.
            ActivePattern.Tag = value;
            RefreshPaletteUI();
        });
        m_tag.onEndEdit.AddListener((value) =>
        {
            RecordPatternUndo();
        });
        m_wrapX.onValueChanged.AddListener((value) =>
        {
            // The dropdown index is cast straight to TextureWrapMode, so the option order must
            // match that enum's values.
            ActivePattern.Coating.WrapX = (TextureWrapMode)value;
            ApplyCoating();
        });
        m_wrapY.onValueChanged.AddListener((value) =>
        {
            ActivePattern.Coating.WrapY = (TextureWrapMode)value;
            ApplyCoating();
        });
        m_tilingX.onValueChanged.AddListener((value) =>
        {
            ActivePattern.Coating.Tiling.x = value;
            ApplyCoating();
        });
        m_tilingY.onValueChanged.AddListener((value) =>
        {
            ActivePattern.Coating.Tiling.y = value;
            ApplyCoating();
        });
        m_offsetX.onValueChanged.AddListener((value) =>
        {
            ActivePattern.Coating.Offset.x = value;
            ApplyCoating();
        });
        m_offsetY.onValueChanged.AddListener((value) =>
        {
            ActivePattern.Coating.Offset.y = value;
            ApplyCoating();
        });
        m_skew0X.onValueChanged.AddListener((value) =>
        {
            ActivePattern.Coating.Skew0.x = value;
            ApplyCoating();
        });
        m_skew0Y.onValueChanged.AddListener((value) =>
        {
            ActivePattern.Coating.Skew0.y = value;
            ApplyCoating();
        });
        m_skew1X.onValueChanged.AddListener((value) =>
        {
            ActivePattern.Coating.Skew1.x = value;
            ApplyCoating();
        });
        m_skew1Y.onValueChanged.AddListener((value) =>
        {
            ActivePattern.Coating.Skew1.y = value;
            ApplyCoating();
        });
        m_rotationX.onValueChanged.AddListener((value) =>
        {
            ActivePattern.Coating.Rotation.x = value;
            ApplyCoating();
        });
        m_rotationY.onValueChanged.AddListener((value) =>
        {
            ActivePattern.Coating.Rotation.y = value;
            ApplyCoating();
        });
        m_rotationZ.onValueChanged.AddListener((value) =>
        {
            ActivePattern.Coating.Rotation.z = value;
            ApplyCoating();
        });
        m_perspectiveX.onValueChanged.AddListener((value) =>
        {
            ActivePattern.Coating.Perspective.x = value;
            ApplyCoating();
        });
        m_perspectiveY.onValueChanged.AddListener((value) =>
        {
            ActivePattern.Coating.Perspective.y = value;
            ApplyCoating();
        });
        m_perspectiveZ.onValueChanged.AddListener((value) =>
        {
            ActivePattern.Coating.Perspective.z = value;
            ApplyCoating();
        });
        // RefreshCoatingSettingsUI sets this slider through value, which fires this listener; undo
        // recording is off then, so the coating is re-applied without a history entry.
        m_hueThreshold.onValueChanged.AddListener((value) =>
        {
            ActivePattern.Coating.HueReplacementRange = value;
            ApplyCoating();
        });

        // decals
        m_decalLayerExterior.onValueChanged.AddListener((value) =>
        {
            // Layer toggles set or clear a single flag in the active decal's mask and leave the
            // other flags as they are.
            SetLayer(PaintDecalLayer.Exterior, value);
            ApplyDecal();
        });
        m_decalLayerInterior.onValueChanged.AddListener((value) =>
        {
            SetLayer(PaintDecalLayer.Interior, value);
            ApplyDecal();
        });
        m_decalLayerGuts.onValueChanged.AddListener((value) =>
        {
            SetLayer(PaintDecalLayer.Guts, value);
            ApplyDecal();
        });
        m_decalLayerDrill.onValueChanged.AddListener(value =>
        {
            SetLayer(PaintDecalLayer.Drill, value);
            ApplyDecal();
        });
        m_decalLayerHull.onValueChanged.AddListener(value =>
        {
            SetLayer(PaintDecalLayer.Hull, value);
            ApplyDecal();
        });
        m_decalLayerWings.onValueChanged.AddListener(value =>
        {
            SetLayer(PaintDecalLayer.Wings, value);
            ApplyDecal();
        });
        m_decalPositionX.onValueChanged.AddListener((value) =>
        {
            // Decal edits go through ApplyDecal, which dirties only the bit of m_selectedDecal.
            ActiveDecal.Position.x = value;
            ApplyDecal();
        });
        m_decalPositionY.onValueChanged.AddListener((value) =>
        {
            ActiveDecal.Position.y = value;
            ApplyDecal();
        });
        m_decalPositionZ.onValueChanged.AddListener((value) =>
        {
            ActiveDecal.Position.z = value;
            ApplyDecal();
        });
        m_decalRotationX.onValueChanged.AddListener((value) =>
        {
            ActiveDecal.Rotation.x = value;
            ApplyDecal();
        });
        m_decalRotationY.onValueChanged.AddListener((value) =>
        {
            ActiveDecal.Rotation.y = value;
            ApplyDecal();
        });
        m_decalRotationZ.onValueChanged.AddListener((value) =>
        {
            ActiveDecal.Rotation.z = value;
            ApplyDecal();
        });
        m_decalScaleX.onValueChanged.AddListener((value) =>
        {
            ActiveDecal.Scale.x = value;
            ApplyDecal();
        });
        m_decalScaleY.onValueChanged.AddListener((value) =>
        {
            ActiveDecal.Scale.y = value;
            ApplyDecal();
        });
        m_decalScaleZ.onValueChanged.AddListener((value) =>
        {
            ActiveDecal.Scale.z = value;
            ApplyDecal();
        });
        m_decalSkewX.onValueChanged.AddListener((value) =>
        {
            ActiveDecal.Skew.x = value;
            ApplyDecal();
        });
        m_decalSkewY.onValueChanged.AddListener((value) =>
        {
            ActiveDecal.Skew.y = value;
            ApplyDecal();
        });
        m_decalWrapX.onValueChanged.AddListener((value) =>
        {
            ActiveDecal.Wrap.x = value;
            ApplyDecal();
        });
        m_decalWrapY.onValueChanged.AddListener((value) =>
        {
            ActiveDecal.Wrap.y = value;
            ApplyDecal();
        });
        m_decalCutoff.onValueChanged.AddListener((value) =>
        {
            // RefreshDecalSettingsUI writes the cutoff and overlay sliders through value, so these
            // two listeners also run during a refresh; undo is off then, but ApplyDecal still
            // re-applies the decal.
            ActiveDecal.CutoffAngle = value;
            ApplyDecal();
        });
        m_decalOverlay.onValueChanged.AddListener((value) =>
        {
            ActiveDecal.Overlay = value;
            ApplyDecal();
        });
        m_decalGradientPosition.onValueChanged.AddListener((value) =>
        {
            ActiveDecal.GradientPosition = value;
            ApplyDecal();
        });
        m_decalGradientRotation.onValueChanged.AddListener((value) =>
        {
            ActiveDecal.GradientRotation = value;
            ApplyDecal();
        });
        m_decalGradientScale.onValueChanged.AddListener((value) =>
        {
            ActiveDecal.GradientScale = value;
            ApplyDecal();
        });
    }

    /// <summary>
    /// Waits until the end of the frame, then renders the thumbnail camera from the guiding
    /// camera's pose into a temporary 512 by 512 render texture and reads it back into m_thumbnail
    /// for Update to consume.
    /// </summary>
    System.Collections.IEnumerator MakeThumbnail()
    {
        yield return new WaitForEndOfFrame();
        var rt = new RenderTexture(512, 512, 24);
        rt.Create();
        m_thumbnail = new Texture2D(512, 512, TextureFormat.RGB24, false);
        m_thumbnailCamera.transform.position = m_guidingCamera.transform.position;
        m_thumbnailCamera.transform.rotation = m_guidingCamera.transform.rotation;
        m_thumbnailCamera.targetTexture = rt;
        // Render draws immediately, so ReadPixels below reads this image from the render texture
        // made active on the next line.
        m_thumbnailCamera.Render();
        RenderTexture.active = rt;
        m_thumbnail.ReadPixels(new Rect(0, 0, rt.width, rt.height), 0, 0);
        m_thumbnail.Apply();
        // The active render target is restored before the temporary texture is released.
        RenderTexture.active = null;
        rt.Release();
    }

    /// <summary>
    /// The subscription is added before the drillship check, so OnDisable's removal stays matched
    /// even when this method returns early.
    /// </summary>
    private void OnEnable()
    {
        SubscribedItems.Changed += GetAvailablePaintjobs;

        if (!UpdateTargetDrillship())
        {
            m_camera.gameObject.SetActive(false);
            return;
        }

        // Advanced mode is restored from the Paint.Advanced key that SetAdvancedMode writes as 1
        // or 0.
        m_advancedMode.SetActive(PlayerPrefs.GetInt("Paint.Advanced", 0) > 0);

        // Seeds the history with the state before any edit, so the first change has an entry to go
        // back to.
        if (m_history.Count == 0)
            RecordPatternUndo();

        if(Steam.IsInitialized)
        {
		    SubscribedItems.Refresh();
        }
        SetUpPaintjobs();
    }

    private void OnDisable()
    {
        // Removes the handler added in OnEnable and closes the custom texture picker.
        SubscribedItems.Changed -= GetAvailablePaintjobs;
        m_customTexturePickerUi.gameObject.SetActive(false);
    }

    private void OnDestroy()
    {
        m_paintjobDownloader.Clear();
    }

    /// <summary>
    /// Order matters: the drillship check assigns m_palette before anything reads it, pending saves
    /// finish before the segment and camera update, and the deferred undo flush runs after input so
    /// edits from this frame are included.
    /// </summary>
    private void Update()
    {
        if(!UpdateTargetDrillship())
        {
            m_camera.gameObject.SetActive(false);
            return;
        }


        if(m_overlayOpened && !SteamUtils.IsOverlayEnabled())
        {
            m_overlayOpened = false;
			// Don't call refresh until Steam is actually refreshed
		    // which can take a little while after the overlay closes.
            if(Steam.IsInitialized)
            {
		        SubscribedItems.Refresh();
            }
        }

        // Saves a new entry from the current palette and thumbnail, appends it, selects it and
        // reloads it through ApplySelectedPaintjob so the editor shows exactly what was stored.
        if (m_storePaintjob && m_thumbnail != null)
        {
            m_palette.Apply();
            var newPaintjob = m_paintjobDownloader.StorePaintjob(m_paintjobNameSource.text, m_palette, m_thumbnail);
            m_availablePaintPalettes.Add(newPaintjob);
            m_storePaintjob = false;
            m_thumbnail = null;
            // The new entry is last in the list, so its index is Count - 1.
            m_selectedPaintjobIndex = m_availablePaintPalettes.Count - 1;
            ApplySelectedPaintjob();
            RefreshPaintjobNameField();
            RefreshUI();
        }
        else if (m_rewritePaintjob && m_thumbnail != null)
        {
            m_palette.Apply();
            // Looks for a local entry (owner id 0) whose title equals the name field; if none
            // matches, the previous selection is the one rewritten.
            for (int i = 0; i < m_availablePaintPalettes.Count; i++)
            {
                if (m_availablePaintPalettes[i].AuthorityId == 0UL &&
                    m_availablePaintPalettes[i].Title == m_paintjobNameSource.text)
                {
                    m_selectedPaintjobIndex = i;
                    break;
                }
            }

            m_paintjobDownloader.RewritePaintjob(
                m_availablePaintPalettes[m_selectedPaintjobIndex].Title,
                m_palette,
                m_thumbnail);
            m_rewritePaintjob = false;
            m_thumbnail = null;
            // Reloads the list from disk so the rewritten thumbnail appears; GetAvailablePaintjobs
            // re-finds the selection by title and Workshop id.
            GetAvailablePaintjobs();
            RefreshUI();
        }

        UpdateSegment();
        UpdateCamera();

        m_undoButton.interactable = m_history.CanGoBack;
        m_redoButton.interactable = m_history.CanGoForward;
        // Collisions are always off in developer mode, whatever m_detectCollisions says.
        m_controller.enabled = m_detectCollisions && !DevMode.Enabled;

        if (m_uiInput.HasInput)
        {
            HandleGlobalInput();
        }

        // Flushes a deferred undo: the retry succeeds once no mouse button is held, the picker is
        // closed and the state differs from the current entry.
        if (m_recordUndoPending && RecordPatternUndo())
        {
            m_palette.SendClientChanges();
        }

        // Button interactability is recomputed every frame, so it follows typing in the name field
        // without extra listeners.
        RefreshPaintjobButtons();
    }

    /// <summary>
    /// Refreshes Workshop subscriptions when the application regains focus; losing focus does
    /// nothing.
    /// </summary>
    void OnApplicationFocus(bool focus)
    {
        if(!focus)
            return;
        if(Steam.IsInitialized)
        {
		    SubscribedItems.Refresh();
        }
    }

    /// <summary>
    /// Persists the choice under the Paint.Advanced key, which OnEnable reads back; calling it with
    /// the state already set does nothing, not even a refresh.
    /// </summary>
    public void SetAdvancedMode(bool enabled)
    {
        if (m_advancedMode.activeSelf != enabled)
        {
            PlayerPrefs.SetInt("Paint.Advanced", enabled ? 1 : 0);
            PlayerPrefs.Save();
            m_advancedMode.SetActive(enabled);
            RefreshUI();
        }
    }

    /// <summary>
    /// Sets the preview palette from the designer.
    /// </summary>
    public void SetPreviewPalette(PaintPalette palette)
    {
        m_palette = palette;
    }

    /// <summary>
    /// True only when a drillship is set, it has a PaintPalette (written into m_palette), the local
    /// player may use its crew and its train is deployed; the checks short-circuit in that order.
    /// </summary>
    bool UpdateTargetDrillship()
    {
        if (m_wagons == null
            || !m_wagons.TryGetComponentSafe(out m_palette)
            || !m_wagons.Crew.CanUse(Player.Local)
            || m_wagons.Train.State != TrainState.Deploy)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Passes WagonCount - 1 as the upper bound to MathUtil.Wrap, so NextSegment and the move input
    /// can step past either end; with no wagons the index is forced to 0.
    /// </summary>
    void SetSegment(int index)
    {
        m_segmentIndex = m_wagons.WagonCount > 0 ? MathUtil.Wrap(index, m_wagons.WagonCount - 1) : 0;
        UpdateSegment();
    }

    /// <summary>
    /// Runs every frame but only rebuilds when the wagon at m_segmentIndex differs from the cached
    /// one; then it reloads and sorts that wagon's camera locations, reselects a location and
    /// rebuilds the location toggles.
    /// </summary>
    void UpdateSegment()
    {
        // With no wagons the segment is null, and the location list below ends up empty.
        var segment = m_wagons.WagonCount > 0 ? m_wagons[m_segmentIndex].Wagon : null;

        if (m_segment != segment)
        {
            m_segment = segment;

            m_cameraLocations.Clear();
            if (m_segment != null)
            {
                m_segment.GetComponentsInChildren(m_cameraLocations);
            }

            // Sorting by SortOrder fixes the order of the toggles and of SelectNextLocation, and
            // decides which location is element 0.
            m_cameraLocations.Sort((a, b) => a.SortOrder.CompareTo(b.SortOrder));

            // Matching by name keeps the view when switching wagons: if both wagons have a
            // location named Front, the camera stays on Front without resetting rotation.
            if (m_selectedLocation != null && TryGetLocation(m_selectedLocation.Name, out var prevLoc))
            {
                SelectLocation(prevLoc, false);
            }
            else
            {
                SelectLocation(m_cameraLocations.At(0), true);
            }

            UpdateCameraUI();
        }
    }

    /// <summary>
    /// Linear search by exact name; the first match in sort order wins when names repeat.
    /// </summary>
    bool TryGetLocation(string name, out PaintCameraLocation loc)
    {
        foreach (var c in m_cameraLocations)
        {
            if (c.Name == name)
            {
                loc = c;
                return true;
            }
        }

        loc = null;
        return false;
    }

    /// <summary>
    /// Resets the selection to -1 before reloading, so the name field and buttons start in the
    /// no-selection state.
    /// </summary>
    void SetUpPaintjobs()
    {
        PaintjobDownloader.EnsurePathToPaintjobs();
        m_selectedPaintjobIndex = -1;

        RefreshButton();
    }

    /// <summary>
    /// Asks Steam to re-download subscribed paint jobs and refreshes subscriptions; when Steam is
    /// not initialized the list is also rebuilt directly here.
    /// </summary>
    public void RefreshButton()
    {
        // just in case we're waiting on a download of a redownloaded item.
        RedownloadSubscribed();
        SubscribedItems.Refresh();
        if(!Steam.IsInitialized)
        {
            GetAvailablePaintjobs();
        }
    }

    /// <summary>
    /// Requests a download of every subscribed item tagged Paint job; the true argument is
    /// SteamUGC.DownloadItem's high-priority flag.
    /// </summary>
    void RedownloadSubscribed()
    {
        foreach(var item in SubscribedItems.Items)
        {
            if(!item.HasTag("Paint job"))
                continue;

            SteamUGC.DownloadItem(new PublishedFileId_t(item.Id), true);
        }
    }

    /// <summary>
    /// A selection past the end is clamped and reloaded: with 3 entries and index 5 the index
    /// becomes 2, and with 0 entries it becomes 0. Then every paintjob button, the pattern list and
    /// the coating and decal panels are rebuilt.
    /// </summary>
    public void RefreshUI()
    {
        if (m_selectedPaintjobIndex > m_availablePaintPalettes.Count - 1)
        {
            m_selectedPaintjobIndex = Mathf.Max(m_availablePaintPalettes.Count - 1, 0);
            ApplySelectedPaintjob();
        }

        // Count + 1 children with child 1 as the template; paintjob i is drawn on child i + 1.
        TemplateCollection.Ensure(m_availablePaintJobContainer.gameObject, m_availablePaintJobContainer.GetChild(1).gameObject, m_availablePaintPalettes.Count + 1);
        for (int i = 0; i < m_availablePaintPalettes.Count; i++)
        {
            SetUpPaintjobButton(i);
        }

        RefreshPaletteUI();
        RefreshPatternUI();
    }

    /// <summary>
    /// Decides which of save, delete and upload are usable from the selection and the current text
    /// of the name field.
    /// </summary>
    void RefreshPaintjobButtons()
    {
        if (m_selectedPaintjobIndex > m_availablePaintPalettes.Count - 1)
        {
            m_selectedPaintjobIndex = Mathf.Max(m_availablePaintPalettes.Count - 1, 0);
        }

        // No selection: delete and upload are off, and saving is allowed under any name not in
        // m_forbiddenNames.
        if(m_selectedPaintjobIndex == -1)
        {
            m_deletePaintjobButton.interactable = false;
			m_uploadPaintjobButton.interactable = false;
			m_savePaintjobButton.interactable = !m_forbiddenNames.Contains(m_paintjobNameSource.text);
            return;
        }

        // default can't be changed or deleted and will refuse to do so if allowed to
        if (m_selectedPaintjobIndex == 0)
        {
            // The default can be saved only as a copy under a different, allowed name.
            m_deletePaintjobButton.interactable = false;
			m_uploadPaintjobButton.interactable = false;
			m_savePaintjobButton.interactable = m_paintjobNameSource.text != m_availablePaintPalettes[m_selectedPaintjobIndex].Title &&
																		!m_forbiddenNames.Contains(m_paintjobNameSource.text);
            return;
        }

        // Upload needs an entry without a Workshop id or without an owner id; save also accepts a
        // changed name, and a forbidden name always blocks saving.
        m_deletePaintjobButton.interactable = true;
        m_uploadPaintjobButton.interactable = m_availablePaintPalettes[m_selectedPaintjobIndex].WorkshopId == 0UL ||
            m_availablePaintPalettes[m_selectedPaintjobIndex].AuthorityId == 0UL;
        m_savePaintjobButton.interactable = (m_availablePaintPalettes[m_selectedPaintjobIndex].WorkshopId == 0UL ||
                    m_availablePaintPalettes[m_selectedPaintjobIndex].AuthorityId == 0UL ||
                    m_paintjobNameSource.text != m_availablePaintPalettes[m_selectedPaintjobIndex].Title) &&
                    !m_forbiddenNames.Contains(m_paintjobNameSource.text);
    }

    /// <summary>
    /// Fills the button for paintjob index with a short label, preview and Workshop icon, binds its
    /// click, and shows its border only in advanced mode for the selected entry.
    /// </summary>
    void SetUpPaintjobButton(int index)
    {
        var thisTransform = m_availablePaintJobContainer.GetChild(index + 1);

        // Labels show at most three characters: a title of Rusty shows Rus, Ab shows Ab, and a
        // null title shows a question mark.
        thisTransform.GetComponentInChildren<TMP_Text>().text = m_availablePaintPalettes[index].Title?.Length > 3 ? m_availablePaintPalettes[index].Title.Substring(0, 3) : m_availablePaintPalettes[index].Title ?? "?";
        foreach (Transform child in thisTransform.GetChildren())
        {
            if (child.name == "Preview")
            {
                child.GetComponent<RoundedRawImage>().texture = m_availablePaintPalettes[index].Thumbnail;
            }

            if(child.name == "WorkshopIcon")
            {
                // The Workshop icon needs both a Workshop id and an owner id, so local entries,
                // whose owner id is 0, show none.
                child.gameObject.SetActive(m_availablePaintPalettes[index].WorkshopId != 0UL
                                        && m_availablePaintPalettes[index].AuthorityId != 0UL);
            }
        }
        // Buttons are set up again on every refresh, so existing listeners are removed first to
        // keep one click handler per button.
        thisTransform.GetComponent<Button>().onClick.RemoveAllListeners();
        thisTransform.GetComponent<Button>().onClick.AddListener(() => SelectPaintJob(thisTransform));
        if (thisTransform.transform.GetChild(0).TryGetComponentSafe<Image>(out var border))
            border.enabled = m_selectedPaintjobIndex != -1 && m_advancedMode.activeSelf && index == m_selectedPaintjobIndex;
    }

    /// <summary>
    /// Lowers m_selectedPattern into range, then sizes the pattern container to one child per
    /// pattern, showing each tag and coating texture and a border on the selected one in advanced
    /// mode.
    /// </summary>
    void RefreshPaletteUI()
    {
        if (m_selectedPattern >= m_palette.Patterns.Count)
        {
            // With 2 patterns and selection 4, the selection becomes 1; with no patterns it
            // becomes 0.
            m_selectedPattern = Mathf.Max(0, m_palette.Patterns.Count - 1);
        }

        int patternCount = m_palette != null ? m_palette.Patterns.Count : 0;
        TemplateCollection.Ensure(m_patternContainer.gameObject, null, patternCount);
        for (int i = 0; i < patternCount; ++i)
        {
            var child = m_patternContainer.GetChild(i);
            child.GetComponentInChildren<TMP_Text>().text = m_palette.Patterns.At(i).Tag ?? string.Empty;
            child.GetComponentInChildren<RawImage>().texture = i < m_palette.Patterns.Count ? m_palette.GetRuntime(i).CoatingTexture : null;
            if(child.GetChild(0).TryGetComponentSafe<Image>(out var border))
                border.enabled = m_advancedMode.activeSelf && i == m_selectedPattern;
        }
    }

    void RefreshPatternUI()
    {
        RefreshCoatingUI();
        RefreshDecalUI();
    }

    /// <summary>
    /// Rebuilds the list from packaged folders under StreamingAssets/Paintjobs, local folders under
    /// PaintjobsPath, then subscribed items tagged Paint job whose folder exists, and finally
    /// re-finds the previous selection so it follows the same entry when indices shift.
    /// </summary>
    void GetAvailablePaintjobs()
    {
        StoredPalette currentSelection = null;
        if (m_selectedPaintjobIndex < m_availablePaintPalettes.Count && m_selectedPaintjobIndex >= 0)
        {
            currentSelection = m_availablePaintPalettes[m_selectedPaintjobIndex];
        }

        m_availablePaintPalettes.Clear();

        var path = Path.Combine(Application.streamingAssetsPath, "Paintjobs");
        var directories = new DirectoryInfo(path).GetDirectories();

        foreach (var directory in directories)
        {
            var packagedPalette = GetStoredPaletteFromDirectory(directory.Name, directory);
            if (packagedPalette is not null)
            {
                var thumbnailPath = Path.Combine(directory.FullName, "thumbnail.png");
                if (File.Exists(thumbnailPath))
                {
                    // Packaged entries take their thumbnail from thumbnail.png, replacing the
                    // texture GetStoredPaletteFromDirectory loaded from a .thumb file.
                    var fileData = File.ReadAllBytes(thumbnailPath);
                    if (fileData is not null)
                    {
                        var tex = new Texture2D(512, 512);
                        ImageConversion.LoadImage(tex, fileData);
                        packagedPalette.Thumbnail = tex;
                    }
                }
                m_availablePaintPalettes.Add(packagedPalette);
            }
        }

        var directories_readWrite = new DirectoryInfo(PaintjobDownloader.PaintjobsPath).GetDirectories();
        foreach (var directory in directories_readWrite)
        {
            var readWritePalette = GetStoredPaletteFromDirectory(directory.Name, directory);
            if (readWritePalette is not null)
                m_availablePaintPalettes.Add(readWritePalette);
        }

        foreach (var workshopPaintjob in SubscribedItems.Items)
        {
            if (!workshopPaintjob.HasTag("Paint job"))
                continue;

            if (!Directory.Exists(workshopPaintjob.Path))
                continue;

            var dirinfo = new DirectoryInfo(workshopPaintjob.Path);
            // Workshop entries pass the item's Owner as AuthorityId; the two disk sources pass
            // none, so their owner id is 0.
            var palette = GetStoredPaletteFromDirectory(workshopPaintjob.Title, dirinfo, workshopPaintjob.Owner);
            if (palette is not null)
            {
                m_availablePaintPalettes.Add(palette);
            }
        }

        // If no entry matches title and Workshop id, the old index is kept, and RefreshUI clamps
        // it if the list became shorter.
        if (currentSelection is not null)
        {
            for (int i = 0; i < m_availablePaintPalettes.Count; i++)
            {
                if (currentSelection.Title == m_availablePaintPalettes[i].Title
                && currentSelection.WorkshopId == m_availablePaintPalettes[i].WorkshopId)
                {
                    m_selectedPaintjobIndex = i;
                    break;
                }
            }
        }

        RefreshUI();
    }

    /// <summary>
    /// Builds an entry only if the first file ending in _paintjob reads as a DataPaintBuffer; the
    /// data itself is dropped here and read again by ApplySelectedPaintjob. Returns null when no
    /// such file exists or reading throws, logging a warning in the latter case.
    /// </summary>
    StoredPalette GetStoredPaletteFromDirectory(string title, DirectoryInfo directory, ulong ownerId = 0UL)
    {
        var files = directory.GetFiles("*_paintjob");
        if (files.Length > 0)
        {
            try
            {
                if (files[0].FullName.ReadFromFile() as PaintUtils.DataPaintBuffer is not null)
                {
                    var palette = new StoredPalette
                    {
                        Title = title,
                        AuthorityId = ownerId,
                        WorkshopId = WorkshopUtils.ReadInfoFile(directory.FullName),
                        Thumbnail = GetThumbnailFromFile(directory)
                    };
                    return palette;
                }
            }
            catch
            {
                Debug.LogWarning("Could not load data " + files[0].FullName);
            }
        }
        return null;
    }

    /// <summary>
    /// Loads the first file matching .thumb* into a new texture; LoadImage resizes the texture to
    /// the image. With no match, the blank 512 by 512 texture is returned, so the result is never
    /// null.
    /// </summary>
    Texture2D GetThumbnailFromFile(DirectoryInfo directory)
    {
        Texture2D tex = new Texture2D(512, 512);
        foreach (var file in directory.GetFiles(".thumb*"))
        {
            var path = file.FullName;
            if (File.Exists(path))
            {
                byte[] fileData = File.ReadAllBytes(path);
                ImageConversion.LoadImage(tex, fileData);
                break;
            }
        }
        return tex;
    }

    /// <summary>
    /// Marks the overlay as opened in either branch, so Update refreshes subscriptions once
    /// SteamUtils.IsOverlayEnabled reports false.
    /// </summary>
    public void OpenWorkshopOverlay()
    {
        m_overlayOpened = true;
        if(Steam.IsInitialized && SteamUtils.IsOverlayEnabled())
        {
            SteamFriends.ActivateGameOverlayToWebPage($"https://steamcommunity.com/app/{WorkshopAppId}/workshop/",
                EActivateGameOverlayToWebPageMode.k_EActivateGameOverlayToWebPageMode_Default);
        }
        else
        {
            Application.OpenURL($"https://steamcommunity.com/app/{WorkshopAppId}/workshop/");
        }
    }

    /// <summary>
    /// If a local folder with the typed name exists, the overwrite confirmation is shown instead;
    /// otherwise the thumbnail coroutine starts and Update finishes the save when the texture is
    /// ready.
    /// </summary>
    public void StorePaintjobLocaly()
    {
        if (Directory.Exists(Path.Combine(PaintjobDownloader.PaintjobsPath, m_paintjobNameSource.text)))
        {
            m_rewritePaintjobConfirmation.SetActive(true);
            return;
        }
        StartCoroutine(MakeThumbnail());
        m_storePaintjob = true;
    }

    /// <summary>
    /// Confirmation path for an existing name: hides the dialog, starts the thumbnail and leaves
    /// the rewrite to Update.
    /// </summary>
    public void RewritePaintjob()
    {
        m_rewritePaintjobConfirmation.SetActive(false);
        StartCoroutine(MakeThumbnail());
        m_rewritePaintjob = true;
    }

    /// <summary>
    /// Uploads the selected entry and passes OnUploadFinished as the completion callback; when the
    /// downloader call returns false, m_paintjobUsesLocalDecalsWindow is shown instead of the
    /// progress window.
    /// </summary>
    public void UploadLocalPaintjob()
    {
        if (m_paintjobDownloader.UploadLocalPaintjob(m_palette, m_availablePaintPalettes[m_selectedPaintjobIndex].WorkshopId, m_availablePaintPalettes[m_selectedPaintjobIndex].Title, workshopId =>
        {
            OnUploadFinished(workshopId);
        }))
        {
            m_uploadingWindow.SetActive(true);
            m_isUploadingText.SetActive(true);
            m_couldNotFinishUploadingText.SetActive(false);
            m_finishedUploadingText.SetActive(false);
            m_uploadFinishedConfirmButton.SetActive(false);
        }
        else
        {
            m_paintjobUsesLocalDecalsWindow.SetActive(true);
        }
    }

    /// <summary>
    /// A Workshop id of 0 is treated as a failed upload. On success the id is stored on the
    /// selected entry unless that is the default at index 0; either way the list is reloaded.
    /// </summary>
    public void OnUploadFinished(ulong workshopId)
    {
        if (workshopId != 0)
        {
            m_isUploadingText.SetActive(false);
            m_couldNotFinishUploadingText.SetActive(false);
            m_finishedUploadingText.SetActive(true);
            m_uploadFinishedConfirmButton.SetActive(true);
            if (m_selectedPaintjobIndex > 0 && m_selectedPaintjobIndex < m_availablePaintPalettes.Count)
            {
                m_availablePaintPalettes[m_selectedPaintjobIndex].WorkshopId = workshopId;
            }
        }
        else
        {
            m_isUploadingText.SetActive(false);
            m_finishedUploadingText.SetActive(false);
            m_couldNotFinishUploadingText.SetActive(true);
            m_uploadFinishedConfirmButton.SetActive(true);
        }
        GetAvailablePaintjobs();
    }

    /// <summary>
    /// Index -1, an empty list or a null title all fall back to the name paintjob.
    /// </summary>
    void RefreshPaintjobNameField()
    {
        if (m_selectedPaintjobIndex == -1)
        {
            m_paintjobNameSource.text = "paintjob";
            return;
        }
        m_paintjobNameSource.text = m_availablePaintPalettes.Count > 0 && m_availablePaintPalettes[m_selectedPaintjobIndex].Title is not null ? m_availablePaintPalettes[m_selectedPaintjobIndex].Title : "paintjob";
    }

    /// <summary>
    /// Loads the selected entry into m_palette and resets pattern and decal selection to 0. Index 0
    /// reads the first _paintjob file in StreamingAssets/Paintjobs/Default; other entries go
    /// through the downloader, keyed by Workshop id only when the entry has an owner, otherwise by
    /// 0 and title.
    /// </summary>
    public void ApplySelectedPaintjob()
    {
        if (m_availablePaintPalettes.Count == 0 || m_selectedPaintjobIndex < 0)
            return;

        m_selectedPattern = 0;
        m_selectedDecal = 0;
        PaintUtils.DataPaintBuffer data = null;
        if (m_selectedPaintjobIndex > 0)
        {
            var workshopId = m_availablePaintPalettes[m_selectedPaintjobIndex].AuthorityId == 0UL
                ? 0UL
                : m_availablePaintPalettes[m_selectedPaintjobIndex].WorkshopId;

            data = m_paintjobDownloader.GetPaintjobData(
                workshopId,
                m_availablePaintPalettes[m_selectedPaintjobIndex].Title);
        }
        else //default
        {
            var defaultFiles = new DirectoryInfo(Path.Combine(Application.streamingAssetsPath, "Paintjobs", "Default")).GetFiles("*_paintjob");
            if (defaultFiles.Length > 0)
            {
                data = defaultFiles[0].FullName.ReadFromFile() as PaintUtils.DataPaintBuffer;
            }
        }

        if (data is not null)
        {
            // Every loaded pattern is validated before applying, and the whole pattern is marked
            // dirty without adding a history entry.
            PaintUtils.LoadPaintJob(m_palette, data);
            foreach(var pattern in m_palette.Patterns)
                pattern.Validate();
            Apply(true, 0xFF, false);
        }
    }

    /// <summary>
    /// Refuses when only one entry exists or the default is selected. Owned Workshop entries are
    /// removed by Workshop id, others by title; the selection then steps back one, so deleting
    /// entry 3 selects and loads entry 2.
    /// </summary>
    public void RemoveActivePaintjob()
    {
        if (m_availablePaintPalettes.Count <= 1 || m_selectedPaintjobIndex == 0)
        {
            return;
        }

        var workshopId = m_availablePaintPalettes[m_selectedPaintjobIndex].WorkshopId != 0ul && m_availablePaintPalettes[m_selectedPaintjobIndex].AuthorityId != 0ul ? m_availablePaintPalettes[m_selectedPaintjobIndex].WorkshopId : 0UL;
        PaintjobDownloader.RemovePaintjob(workshopId, m_availablePaintPalettes[m_selectedPaintjobIndex].Title);
        m_availablePaintPalettes.RemoveAt(m_selectedPaintjobIndex);
        m_selectedPaintjobIndex--;

        ApplySelectedPaintjob();
        RefreshUI();
        RefreshPaintjobNameField();
    }

    public void SelectPaintJob(Transform sibling)
    {
        // Subtracts one because paintjob i is drawn on child i + 1 of the container.
        m_selectedPaintjobIndex = sibling.GetSiblingIndex() - 1;

        ApplySelectedPaintjob();

        RefreshPaintjobNameField();
        RefreshUI();
    }

    /// <summary>
    /// Loads the first _paintjob file of the first folder under StreamingAssets/Paintjobs into
    /// m_palette and applies it; unlike ApplySelectedPaintjob it neither validates patterns nor
    /// resets the selection, and a read failure only logs.
    /// </summary>
    public void ResetPaintPalette()
    {
        var files = new DirectoryInfo(Path.Combine(Application.streamingAssetsPath, "Paintjobs")).GetDirectories()[0].GetFiles("*_paintjob");
        if (files.Length > 0)
        {
            try
            {
                if (files[0].FullName.ReadFromFile() as PaintUtils.DataPaintBuffer is PaintUtils.DataPaintBuffer paintjob)
                {
                    PaintUtils.LoadPaintJob(m_palette, paintjob);
                    m_palette.Apply();
                }
            }
            catch
            {
                Debug.LogWarning("Could not load data " + files[0].FullName);
            }
        }
    }

    void RefreshCoatingUI()
    {
        // The coating is taken by reference and passed on with in, so the refresh reads the
        // palette's data directly.
        ref var coating = ref ActivePattern.Coating;

        m_tag.text = ActivePattern.Tag;
        RefreshCoatingColorUI(in coating);
        RefreshCoatingSettingsUI(in coating);
    }

    /// <summary>
    /// Lowers m_selectedDecal into the active pattern's decals (a null array counts as empty), then
    /// refreshes the list, colors and settings; with no decals those read the scratch decal.
    /// </summary>
    public void RefreshDecalUI()
    {
        var decals = ActivePattern.Decals ?? EmptyArray<PaintDecal>.Value;
        if (m_selectedDecal >= decals.Length)
        {
            m_selectedDecal = Mathf.Max(0, decals.Length - 1);
        }

        m_decalEditGroup.interactable = HasActiveDecal;
        RefreshDecalSelectionUI(decals);
        RefreshDecalColorUI(ActiveDecal);
        RefreshDecalSettingsUI(in ActiveDecal);
    }

    void RefreshDecalSelectionUI(PaintDecal[] decals)
    {
        int count = decals?.Length ?? 0;

        // Adding stops at PaintPalette.PatternDecalCount, and removing needs at least one decal.
        m_decalAddButton.interactable = decals != null && count < PaintPalette.PatternDecalCount;
        m_decalRemoveButton.interactable = decals != null && count > 0;

        TemplateCollection.Ensure(m_decalSelectionContainer.gameObject, null, count);
        for (int i = 0; i < count; ++i)
        {
            var item = decals[i];
            var child = m_decalSelectionContainer.GetChild(i);
            var rawImage = child.GetComponentInChildren<RawImage>();

            var texture = item.TextureResource != null ? item.TextureResource.Resource as Texture2D : null;
            Vector3 scale = Vector3.one;
            if (texture != null)
            {
                // Keeps the texture's aspect by shrinking the shorter axis: a 256 by 512 texture
                // gets scale 0.5 on x and 1 on y.
                scale.x = texture.width < texture.height ? texture.width / (float)texture.height : 1f;
                scale.y = texture.height < texture.width ? texture.height / (float)texture.width : 1f;
            }

            rawImage.texture = texture;
            rawImage.rectTransform.localScale = scale;
            if (child.GetChild(0).TryGetComponentSafe<Image>(out var border))
                border.enabled = i == m_selectedDecal;
        }
        UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate(m_decalSelectionContainer as RectTransform);
    }

    /// <summary>
    /// Coating colors are one flat array split into rows by Widths: with widths 2 and 3, row 0
    /// shows colors 0 and 1 and row 1 shows colors 2 to 4. Adding a row also needs free color
    /// capacity, and removing one needs more than one color and more than one row.
    /// </summary>
    void RefreshCoatingColorUI(in PaintCoating coating)
    {
        m_coatingColorAddButton.interactable = coating.Color.Colors.Length < PaintCoating.MaxGradientColors;
        m_coatingColorAddRowButton.interactable = m_coatingColorAddButton.interactable && coating.Color.Widths.Length < PaintCoating.MaxHeight;
        m_coatingColorRemoveButton.interactable = coating.Color.Colors.Length > 1;
        m_coatingColorRemoveRowButton.interactable = m_coatingColorRemoveButton.interactable && coating.Color.Widths.Length > 1;

        var paintColor = coating.Color;

        TemplateCollection.Ensure(m_coatingColorRowContainer.gameObject, null, paintColor.Widths.Length);
        int colorIndex = 0;
        for (int row = 0; row < paintColor.Widths.Length; ++row)
        {
            int width = paintColor.Widths[row];
            var rowContainer = m_coatingColorRowContainer.GetChild(row).GetChild(0);
            TemplateCollection.Ensure(rowContainer.gameObject, null, width);
            for (int column = 0; column < width; ++column)
            {
                var child = rowContainer.GetChild(column);
                var rawImage = child.GetComponentInChildren<RawImage>();
                rawImage.color = ColorPickerUI.GetPreviewColor(paintColor.Colors[colorIndex + column]);
            }
            // Advances past this row so the next row starts at the first color after it.
            colorIndex += width;
        }

        LayoutRebuilder.ForceRebuildLayoutImmediate(m_coatingColorRowContainer as RectTransform);
    }

    /// <summary>
    /// Writes each coating control with undo recording off; the finally restores the previous flag
    /// even if a setter throws, so recording is not left disabled.
    /// </summary>
    void RefreshCoatingSettingsUI(in PaintCoating coating)
    {
        bool prev = m_allowRecordUndo;
        m_allowRecordUndo = false;
        try
        {
            m_gradient.SetIsOnWithoutNotify(coating.Gradient);
            m_wrapX.SetValueWithoutNotify((int)coating.WrapX);
            m_wrapY.SetValueWithoutNotify((int)coating.WrapY);

            m_tilingX.SetValueWithoutNotify(coating.Tiling.x);
            m_tilingY.SetValueWithoutNotify(coating.Tiling.y);
            m_offsetX.SetValueWithoutNotify(coating.Offset.x);
            m_offsetY.SetValueWithoutNotify(coating.Offset.y);
            m_skew0X.SetValueWithoutNotify(coating.Skew0.x);
            m_skew0Y.SetValueWithoutNotify(coating.Skew0.y);
            m_skew1X.SetValueWithoutNotify(coating.Skew1.x);
            m_skew1Y.SetValueWithoutNotify(coating.Skew1.y);
            m_rotationX.SetValueWithoutNotify(coating.Rotation.x);
            m_rotationY.SetValueWithoutNotify(coating.Rotation.y);
            m_rotationZ.SetValueWithoutNotify(coating.Rotation.z);
            m_perspectiveX.SetValueWithoutNotify(coating.Perspective.x);
            m_perspectiveY.SetValueWithoutNotify(coating.Perspective.y);
            m_perspectiveZ.SetValueWithoutNotify(coating.Perspective.z);
            // Set through value, so the hue listener in Awake runs and re-applies the coating,
            // without recording undo because the flag is off.
            m_hueThreshold.value = coating.HueReplacementRange;
        }
        finally
        {
            m_allowRecordUndo = prev;
        }
    }

    /// <summary>
    /// Takes the decal by value; a null gradient counts as zero colors, adding stops at
    /// PaintDecal.MaxGradientLength, and removing keeps at least one color.
    /// </summary>
    void RefreshDecalColorUI(PaintDecal decal)
    {
        int colorCount = decal.Gradient?.Length ?? 0;
        m_decalColorAddButton.interactable = colorCount < PaintDecal.MaxGradientLength;
        m_decalColorRemoveButton.interactable = colorCount > 1;

        TemplateCollection.Ensure(m_decalColorContainer.gameObject, null, colorCount);
        for (int i = 0; i < colorCount; ++i)
        {
            var buttonChild = m_decalColorContainer.GetChild(i);
            var rawImage = buttonChild.GetComponentInChildren<RawImage>();
            rawImage.color = ColorPickerUI.GetPreviewColor(decal.Gradient[i]);
        }

        LayoutRebuilder.ForceRebuildLayoutImmediate(m_decalColorContainer as RectTransform);
    }

    void RefreshDecalSettingsUI(in PaintDecal decal)
    {
        bool prev = m_allowRecordUndo;
        m_allowRecordUndo = false;
        try
        {
            // Each layer toggle shows whether its flag is present in the decal's Layers mask.
            m_decalLayerExterior.SetIsOnWithoutNotify((decal.Layers & PaintDecalLayer.Exterior) != 0);
            m_decalLayerInterior.SetIsOnWithoutNotify((decal.Layers & PaintDecalLayer.Interior) != 0);
            m_decalLayerGuts.SetIsOnWithoutNotify((decal.Layers & PaintDecalLayer.Guts) != 0);
            m_decalLayerDrill.SetIsOnWithoutNotify((decal.Layers & PaintDecalLayer.Drill) != 0);
            m_decalLayerHull.SetIsOnWithoutNotify((decal.Layers & PaintDecalLayer.Hull) != 0);
            m_decalLayerWings.SetIsOnWithoutNotify((decal.Layers & PaintDecalLayer.Wings) != 0);

            m_decalPositionX.SetValueWithoutNotify(decal.Position.x);
            m_decalPositionY.SetValueWithoutNotify(decal.Position.y);
            m_decalPositionZ.SetValueWithoutNotify(decal.Position.z);
            m_decalRotationX.SetValueWithoutNotify(decal.Rotation.x);
            m_decalRotationY.SetValueWithoutNotify(decal.Rotation.y);
            m_decalRotationZ.SetValueWithoutNotify(decal.Rotation.z);
            m_decalScaleX.SetValueWithoutNotify(decal.Scale.x);
            m_decalScaleY.SetValueWithoutNotify(decal.Scale.y);
            m_decalScaleZ.SetValueWithoutNotify(decal.Scale.z);
            m_decalSkewX.SetValueWithoutNotify(decal.Skew.x);
            m_decalSkewY.SetValueWithoutNotify(decal.Skew.y);
            m_decalWrapX.SetValueWithoutNotify(decal.Wrap.x);
            m_decalWrapY.SetValueWithoutNotify(decal.Wrap.y);
            // These two sliders are set through value and so notify their listeners, which
            // re-apply the decal without recording undo.
            m_decalCutoff.value = decal.CutoffAngle;
            m_decalOverlay.value = decal.Overlay;
            m_decalGradientPosition.SetValueWithoutNotify(decal.GradientPosition);
            m_decalGradientRotation.SetValueWithoutNotify(decal.GradientRotation);
            m_decalGradientScale.SetValueWithoutNotify(decal.GradientScale);
        }
        finally
        {
            m_allowRecordUndo = prev;
        }
    }

    /// <summary>
    /// Clears the given flag, then adds it back only when value is true: Layers of Exterior and
    /// Hull with Hull and false becomes Exterior alone.
    /// </summary>
    public void SetLayer(PaintDecalLayer exterior, bool value)
    {
        ActiveDecal.Layers = (ActiveDecal.Layers & ~exterior) | (value ? exterior : 0);
    }

    /// <summary>
    /// Adds a pattern, re-applies the palette and rebuilds the pattern list's parent layout before
    /// RefreshUI; no history entry is added here.
    /// </summary>
    public void AddPattern()
    {
        m_palette.AddPattern(new Color(1, 0, 0, 0));
        m_palette.Apply();

        UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate(m_patternContainer.transform.parent as RectTransform);

        RefreshUI();
    }

    /// <summary>
    /// Unlike RemoveSelectedPattern, no index is passed to m_palette.RemovePattern and no undo is
    /// recorded.
    /// </summary>
    public void RemovePattern()
    {
        m_palette.RemovePattern();
        m_palette.Apply();

        UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate(m_patternContainer.transform.parent as RectTransform);

        RefreshUI();
    }

    /// <summary>
    /// Always keeps at least one pattern. The selection stays unless it was the last index:
    /// deleting index 2 of 3 selects 1, deleting index 0 of 3 keeps 0.
    /// </summary>
    public void RemoveSelectedPattern()
    {
        if (m_palette.Patterns.Count == 1)
        {
            return;
        }

        m_palette.DeletePattern(m_selectedPattern);
        m_palette.Apply();
        m_selectedPattern = m_selectedPattern < (m_palette.Patterns.Count - 1) ? m_selectedPattern : m_palette.Patterns.Count - 1;
        RecordPatternUndo();

        UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate(m_patternContainer.transform.parent as RectTransform);

        RefreshUI();
    }

    /// <summary>
    /// decals refers to the pattern's own field, so assigning the appended array replaces it in the
    /// palette; at PatternDecalCount nothing happens. The new decal becomes the selection.
    /// </summary>
    public void AddDecal()
    {
        ref var decals = ref ActivePattern.Decals;
        if (decals.Length < PaintPalette.PatternDecalCount)
        {
            decals = ArrayHelper.Append(decals, m_defaultDecal.Clone());
            Apply(false, 0xFF, true);
            m_selectedDecal = decals.Length - 1;
            RefreshDecalUI();
        }
    }

    /// <summary>
    /// Drops the last decal whatever is selected; RefreshDecalUI then lowers m_selectedDecal if it
    /// points past the end.
    /// </summary>
    public void RemoveDecal()
    {
        ref var decals = ref ActivePattern.Decals;
        if (decals.Length != 0)
        {
            Array.Resize(ref decals, decals.Length - 1);
            Apply(false, 0xFF, true);
            RefreshDecalUI();
        }
    }

    /// <summary>
    /// Copies the array, shrinks it by one, then copies back every element except m_selectedDecal
    /// in order: removing index 1 from A, B, C gives A, C.
    /// </summary>
    public void RemoveActiveDecal()
    {
        ref var decals = ref ActivePattern.Decals;

        if (decals.Length != 0)
        {
            var tmp = new PaintDecal[decals.Length];
            Array.Copy(decals, tmp, decals.Length);

            Array.Resize(ref decals, decals.Length - 1);

            int index = 0;
            for (int i = 0; i < tmp.Length; i++)
            {
                if (i != m_selectedDecal)
                {
                    decals[index++] = tmp[i];
                }
            }

            Apply(false, 0xFF, true);
            RefreshDecalUI();
        }
    }

    /// <summary>
    /// Holding Control deletes the clicked decal; a plain click selects it.
    /// </summary>
    public void OnDecalClick(RectTransform sender)
    {
        if (IsDeleteModifierPressed)
        {
            DeleteDecal(sender);
        }
        else
        {
            SelectDecal(sender);
        }
    }

    public void SelectDecal(RectTransform sender)
    {
        // The sibling index in the decal container is the decal index.
        int selectedDecalIndex = sender.transform.GetSiblingIndex();
        m_selectedDecal = selectedDecalIndex;
        RecordPatternUndo();
        RefreshDecalUI();
    }

    public void DeleteDecal(RectTransform sender)
    {
        // Deletes by the clicked button's sibling index, not by the current selection.
        int selectedDecalIndex = sender.transform.GetSiblingIndex();
        ArrayHelper.RemoveAt(ref ActivePattern.Decals, selectedDecalIndex);
        Apply(false, 0xFF, true);
        RefreshDecalUI();
    }

    public void NextSegment(int offset)
    {
        // SetSegment wraps the result, so stepping past either end of the wagon list loops around.
        SetSegment(m_segmentIndex + offset);
    }

    /// <summary>
    /// In developer mode or the editor, with advanced mode on and Control held, the clicked pattern
    /// is deleted and every segment replaces that index with 0xFF and shifts higher indices down by
    /// one. Otherwise it becomes the selected pattern with decal 0. Outside advanced mode the
    /// pattern is also painted onto the whole drillship.
    /// </summary>
    public void SelectPattern(RectTransform sender)
    {
        if (DevMode.EnabledOrEditor && m_advancedMode.activeSelf && IsDeleteModifierPressed)
        {
            int index = sender.GetSiblingIndex();
            m_palette.DeletePattern(index);
            m_palette.Apply();

            foreach (var seg in m_palette.GetComponentsInChildren<PaintSegment>())
            {
                seg.ReplacePattern((byte)index, 0xFF);
                seg.ShiftPattern((byte)(index + 1), -1);
                seg.NotifyPaletteChanged();
                seg.SendClientChanges();
            }

            RefreshUI();
        }
        else
        {
            // Selecting resets the decal selection to 0 and records undo so the selection change
            // can be stepped back.
            m_selectedPattern = sender.GetSiblingIndex();
            m_selectedDecal = 0;
            RecordPatternUndo();
            RefreshUI();
        }
        if (!m_advancedMode.activeSelf)
        {
            ApplyPaintDrillship();
        }
    }

    /// <summary>
    /// Index-based version of the RectTransform overload, with the same delete, select and
    /// whole-drillship paint rules.
    /// </summary>
    public void SelectPattern(int index)
    {
        if (DevMode.EnabledOrEditor && m_advancedMode.activeSelf && IsDeleteModifierPressed)
        {
            m_palette.DeletePattern(index);
            m_palette.Apply();

            foreach (var seg in m_palette.GetComponentsInChildren<PaintSegment>())
            {
                seg.ReplacePattern((byte)index, 0xFF);
                seg.ShiftPattern((byte)(index + 1), -1);
                seg.NotifyPaletteChanged();
                seg.SendClientChanges();
            }

            RefreshUI();
        }
        else
        {
            m_selectedPattern = index;
            m_selectedDecal = 0;
            RecordPatternUndo();
            RefreshUI();
        }
        if (!m_advancedMode.activeSelf)
        {
            ApplyPaintDrillship();
        }
    }

    /// <summary>
    /// Records undo first, when asked, so the state includes the edit just made; then marks the
    /// selected pattern's coating and the decals in decalMask dirty and re-applies. Client changes
    /// are sent only when a new state was recorded; a deferred record sends later from Update.
    /// </summary>
    public void Apply(bool coating, byte decalMask, bool recordUndo = true)
    {
        bool wasNew = recordUndo && RecordPatternUndo();
        m_palette.SetDirtyBits(m_selectedPattern, coating, decalMask);
        m_palette.Apply();
        if (wasNew)
        {
            m_palette.SendClientChanges();
        }
    }

    public void ApplyCoating()
    {
        // Decal mask 0: only the coating of the selected pattern is marked dirty.
        Apply(true, 0, true);
    }

    public void ApplyDecal()
    {
        // One bit per decal index: decal 3 gives 1 << 3, which is 0x08.
        Apply(false, (byte)(1 << m_selectedDecal), true);
    }

    public void RemoveColorRow()
    {
        ref var color = ref ActivePattern.Coating.Color;

        if (color.Colors.Length > 1 && color.Widths.Length > 1)
        {
            // remove the last row and all its colors.
            int lastRowWidth = color.Widths[color.Widths.Length - 1];
            // Example: widths 2 and 3 with 5 colors become width 2 with 2 colors, since the last
            // row's 3 colors are cut off the end.
            Array.Resize(ref color.Widths, color.Widths.Length - 1);
            Array.Resize(ref color.Colors, color.Colors.Length - lastRowWidth);

            ApplyCoating();
            RefreshCoatingColorUI(in ActivePattern.Coating);
        }
    }

    public void AddColorRow()
    {
        ref var color = ref ActivePattern.Coating.Color;

        if (color.Colors.Length < PaintCoating.MaxGradientColors
            && color.Widths.Length < PaintCoating.MaxHeight)
        {
            // add another row that'll contain 1 color.
            Array.Resize(ref color.Widths, color.Widths.Length + 1);
            // Example: width 2 with 2 colors becomes widths 2 and 1 with 3 colors, the new row
            // holding one default color.
            color.Widths[color.Widths.Length - 1] = 1;

            // add the color to the end of the color array.
            color.Colors = ArrayHelper.Append(color.Colors, m_defaultColor);

            ApplyCoating();
            RefreshCoatingColorUI(in ActivePattern.Coating);
        }
    }

    /// <summary>
    /// Inserts a default color at the end of the clicked row: the earlier row widths are summed,
    /// then this row's width is added before it grows. With widths 2 and 3, row 0 inserts at 2 and
    /// the widths become 3 and 3.
    /// </summary>
    public void AddColor(Transform rowTransform)
    {
        ref var color = ref ActivePattern.Coating.Color;

        if (color.Colors.Length < PaintCoating.MaxGradientColors)
        {
            int rowIndex = rowTransform.GetSiblingIndex();

            int insertIndex = 0;
            for(int i = 0; i < rowIndex; ++i)
            {
                insertIndex += color.Widths[i];
            }
            // Post-increment: the old width is added to the index, then the row grows by one.
            insertIndex += color.Widths[rowIndex]++;

            ArrayHelper.Insert(ref color.Colors, insertIndex, m_defaultColor);

            ApplyCoating();
            RefreshCoatingColorUI(in ActivePattern.Coating);
        }
    }

    /// <summary>
    /// Removes the last color of the clicked row and drops the row when it reaches width 0; at
    /// least one color always remains.
    /// </summary>
    public void RemoveColor(Transform rowTransform)
    {
        ref var color = ref ActivePattern.Coating.Color;

        if (color.Colors.Length > 1)
        {
            int rowIndex = rowTransform.GetSiblingIndex();

            // GetColorIndex on the coating gradient turns row and last column into the flat array
            // index.
            int removeIndex = color.GetColorIndex(rowIndex, color.Widths[rowIndex] - 1);

            ArrayHelper.RemoveAt(ref color.Colors, removeIndex);
            if (--color.Widths[rowIndex] == 0)
            {
                ArrayHelper.RemoveAt(ref color.Widths, rowIndex);
            }

            ApplyCoating();
            RefreshCoatingColorUI(in ActivePattern.Coating);
        }
    }

    /// <summary>
    /// Control-click deletes the color; a plain click opens the color picker.
    /// </summary>
    public void OnColorClick(RectTransform colorButton)
    {
        if (IsDeleteModifierPressed)
        {
            DeleteColor(colorButton);
        }
        else
        {
            EditColor(colorButton);
        }
    }

    public void EditColor(RectTransform colorButton)
    {
        // The callback captures this flat index, so every change from the picker writes to the
        // same slot.
        int colorIndex = GetColorIndex(colorButton, out var rowIndex);
        var color = ArrayHelper.At(ActivePattern.Coating.Color.Colors, colorIndex, m_defaultColor);

        m_colorPickerUi.Show(color, false, colorButton, (color) => SetCoatingColor(color, colorIndex));
    }

    public void DeleteColor(RectTransform colorButton)
    {
        // Deletes the clicked color and drops its row if that row becomes empty, keeping at least
        // one color overall.
        int colorIndex = GetColorIndex(colorButton, out var rowIndex);

        ref var color = ref ActivePattern.Coating.Color;

        if (color.Colors.Length > 1)
        {
            ArrayHelper.RemoveAt(ref color.Colors, colorIndex);
            if (--color.Widths[rowIndex] == 0)
            {
                ArrayHelper.RemoveAt(ref color.Widths, rowIndex);
            }

            ApplyCoating();
            RefreshCoatingColorUI(in ActivePattern.Coating);
        }
    }

    /// <summary>
    /// Turns a button's row and column into the flat color index by adding all earlier row widths:
    /// column 1 of row 2 with widths 2, 3 and 1 gives 1 + 2 + 3 = 6.
    /// </summary>
    int GetColorIndex(Transform colorButton, out int rowIndex)
    {
        rowIndex = GetColorRow(colorButton);
        int colorIndex = colorButton.GetSiblingIndex();

        int[] paletteWidths = ActivePattern.Coating.Color.Widths;

        for (int i = 0; i < rowIndex; ++i)
        {
            colorIndex += paletteWidths[i];
        }
        return colorIndex;
    }

    /// <summary>
    /// Climbs parents until reaching the direct child of m_coatingColorRowContainer and returns its
    /// sibling index; the button must sit somewhere below that container.
    /// </summary>
    int GetColorRow(Transform colorButton)
    {
        var child = colorButton;
        while (true)
        {
            var parent = child.parent;
            if (parent == m_coatingColorRowContainer)
            {
                return child.GetSiblingIndex();
            }
            child = parent;
        }
    }

    public void AddDecalColor()
    {
        // Works through a reference, so the appended array replaces the active decal's gradient;
        // with no active decal the scratch decal is changed.
        ref var decal = ref ActiveDecal;
        if (decal.Gradient.Length < PaintDecal.MaxGradientLength)
        {
            decal.Gradient = ArrayHelper.Append(decal.Gradient, m_defaultDecalColor);
            ApplyDecal();
            RefreshDecalColorUI(decal);
        }
    }

    public void RemoveDecalColor()
    {
        // Drops the last gradient color, keeping at least one.
        ref var decal = ref ActiveDecal;
        if (decal.Gradient.Length > 1)
        {
            Array.Resize(ref decal.Gradient, decal.Gradient.Length - 1);
            ApplyDecal();
            RefreshDecalColorUI(decal);
        }
    }

    public void OnDecalColorClick(RectTransform colorButton)
    {
        if (IsDeleteModifierPressed)
        {
            DeleteDecalColor(colorButton);
        }
        else
        {
            EditDecalColor(colorButton);
        }
    }

    public void EditDecalColor(RectTransform colorButton)
    {
        // The gradient index is the button's sibling index; a missing entry falls back to
        // m_defaultDecalColor as the picker's start value.
        int colorIndex = colorButton.GetSiblingIndex();
        var color = ArrayHelper.At(ActiveDecal.Gradient, colorIndex, m_defaultDecalColor);

        m_colorPickerUi.Show(color, true, colorButton, (color) => SetDecalColor(color, colorIndex));
    }

    public void DeleteDecalColor(RectTransform colorButton)
    {
        // Deletes by the clicked button's sibling index, keeping at least one gradient color.
        int colorIndex = colorButton.GetSiblingIndex();
        ref var decal = ref ActiveDecal;
        if (decal.Gradient.Length > 1)
        {
            ArrayHelper.RemoveAt(ref decal.Gradient, colorIndex);
            ApplyDecal();
            RefreshDecalColorUI(decal);
        }
    }

    public void BrowseTexture()
    {
        // Opens the texture picker on the current resource; SetDecalTexture assigns the chosen
        // one.
        m_texturePickerUi.Show(ActiveDecal.TextureResource, value => SetDecalTexture(value));
    }

    public void BrowseTextureCustom()
    {
        m_customTexturePickerUi.Show(decal => SetCustomDecalTexture(decal));
    }

    /// <summary>
    /// Both texture setters write through ActiveDecal, re-apply that decal and refresh the decal
    /// panel so the list thumbnail and its aspect scale update.
    /// </summary>
    void SetCustomDecalTexture(DecalResource decal)
    {
        ActiveDecal.TextureResource = decal;
        ApplyDecal();
        RefreshDecalUI();
    }

    void SetDecalTexture(ResourceDefinition value)
    {
        ActiveDecal.TextureResource = value;
        ApplyDecal();
        RefreshDecalUI();
    }

    public void CopyPattern()
    {
        // Puts the active pattern's serialized text on the system clipboard.
        GUIUtility.systemCopyBuffer = ActivePattern.WriteToString();
    }

    /// <summary>
    /// Picker callback: an index that is no longer in range, for instance after colors were
    /// removed, is ignored. The pattern list is refreshed as well because it shows each coating
    /// texture.
    /// </summary>
    void SetCoatingColor(Color color, int colorIndex)
    {
        ref var coating = ref ActivePattern.Coating;
        var colors = coating.Color.Colors;
        if (colorIndex >= 0 && colorIndex < colors.Length)
        {
            colors[colorIndex] = color;
            ApplyCoating();
            RefreshCoatingColorUI(in coating);
            RefreshPaletteUI();
        }
    }

    /// <summary>
    /// Picker callback for decal colors; an index outside the current gradient is ignored.
    /// </summary>
    void SetDecalColor(Color color, int colorIndex)
    {
        ref var decal = ref ActiveDecal;
        var colors = decal.Gradient;
        if (colorIndex >= 0 && colorIndex < colors.Length)
        {
            colors[colorIndex] = color;
            ApplyDecal();
            RefreshDecalColorUI(decal);
        }
    }

    /// <summary>
    /// With wrap, adding Count - 1 instead of subtracting 1 keeps the modulo non-negative: with 4
    /// locations, previous from 0 gives (0 + 3) % 4 = 3. Without wrap the index is clamped at both
    /// ends.
    /// </summary>
    public void SelectNextLocation(bool next, bool wrap)
    {
        if (m_cameraLocations.Count > 0)
        {
            int index = m_cameraLocations.IndexOf(m_selectedLocation);

            if (wrap)
            {
                index += next ? 1 : m_cameraLocations.Count - 1;
                index %= m_cameraLocations.Count;
            }
            else
            {
                index += next ? 1 : -1;
                index = Mathf.Clamp(index, 0, m_cameraLocations.Count - 1);
            }

            SelectLocation(m_cameraLocations.At(index), true);
            UpdateCameraUI();
        }
    }

    /// <summary>
    /// Toggle events fire when turning off too; only the toggle turning on selects, by its sibling
    /// index.
    /// </summary>
    public void SelectLocation(Toggle sender)
    {
        if (sender.isOn)
        {
            SelectLocation(m_cameraLocations.At(sender.transform.GetSiblingIndex()), true);
            UpdateCameraUI();
        }
    }

    /// <summary>
    /// Outside advanced mode every request goes to the first location. A rotation reset zeroes the
    /// local azimuth and takes elevation from the location's own rotation in degrees, or
    /// m_defaultElevation with no location.
    /// </summary>
    public void SelectLocation(PaintCameraLocation location, bool resetRotation)
    {
        if (!m_advancedMode.activeSelf)
        {
            location = m_cameraLocations.At(0);
        }

        if (m_selectedLocation != location)
        {
            m_selectedLocation = location;
        }

        if (resetRotation)
        {
            m_localAzimuth = 0.0f;
            m_globalElevation = m_selectedLocation != null
                ? new AzimuthElevation(m_selectedLocation.transform.rotation).Elevation * Mathf.Rad2Deg
                : m_defaultElevation;
        }
    }

    /// <summary>
    /// Restores the inspector distance and resets rotation for the current location.
    /// </summary>
    public void ResetCamera()
    {
        m_distance = m_defaultDistance;
        SelectLocation(m_selectedLocation, true);
    }

    /// <summary>
    /// One toggle per location showing its name; only the selected one is on, set without notify so
    /// SelectLocation(Toggle) is not called back.
    /// </summary>
    void UpdateCameraUI()
    {
        TemplateCollection.Ensure(m_locationContainer.gameObject, null, m_cameraLocations.Count);
        for (int i = 0; i < m_cameraLocations.Count; i++)
        {
            var child = m_locationContainer.GetChild(i);
            var location = m_cameraLocations[i];
            child.GetComponentInChildren<TMP_Text>().text = location.Name;
            child.GetComponentInChildren<Toggle>().SetIsOnWithoutNotify(m_selectedLocation == location);
        }
    }

    /// <summary>
    /// A location with a positive MinDistance is orbited; zero or less places the camera at the
    /// location and only turns it. With no location selected the camera orbits the grid center at
    /// m_defaultAzimuth.
    /// </summary>
    public void UpdateCamera()
    {
        if (m_segment != null)
        {
            if (m_selectedLocation == null)
            {
                OrbitCamera(m_segment.Grid.WorldCenter, Quaternion.AngleAxis(m_defaultAzimuth, Vector3.up));
                return;
            }
            else if (m_selectedLocation.Limits.MinDistance > 0f)
            {
                OrbitCamera(m_selectedLocation.transform.position, m_selectedLocation.transform.rotation);
            }
            else
            {
                FpsCamera(m_selectedLocation.transform.position, m_selectedLocation.transform.rotation);
            }
        }
    }

    /// <summary>
    /// Keeps the location's azimuth plus the local offset but replaces its elevation with
    /// m_globalElevation, converting degrees to radians.
    /// </summary>
    void FpsCamera(Vector3 position, Quaternion rotation)
    {
        var az = new AzimuthElevation(rotation);
        az.Azimuth += m_localAzimuth * Mathf.Deg2Rad;
        az.Elevation = m_globalElevation * Mathf.Deg2Rad;

        var finalRotation = az.GetQuaternion(0f);
        m_controller.transform.position = position;
        m_controller.transform.rotation = finalRotation;
    }

    /// <summary>
    /// Aims to place the controller m_distance back along the view direction from target: with
    /// distance 30 looking along +Z at the origin, the goal is (0, 0, -30). Move can stop short on
    /// collision, so the final rotation looks at the target from wherever the controller ended up.
    /// </summary>
    void OrbitCamera(Vector3 target, Quaternion rotation)
    {
        // Calculate swizzled azimuth/elevation
        var az = new AzimuthElevation(rotation);
        az.Azimuth += m_localAzimuth * Mathf.Deg2Rad;
        az.Elevation = m_globalElevation * Mathf.Deg2Rad;

        // Set position and move the character controller
        var lookDir = QuaternionExtensions.GetForward(az.GetQuaternion(0f));

        var movement = (target - lookDir * m_distance) - m_controller.transform.position;

        if (m_controller.enabled)
        {
            m_controller.Move(movement);
        }
        else
        {
            m_controller.transform.position += movement;
        }

        m_controller.transform.rotation = Quaternion.LookRotation(target - m_controller.transform.position);
    }

    /// <summary>
    /// Stores the hit point and normal in the segment's local space, so the decal is positioned
    /// relative to that segment.
    /// </summary>
    public static void PlaceDecal(ref PaintDecal decal, PaintSegment segment, Vector3 worldPosition, Vector3 worldNormal)
    {
        var transform = segment.GetWorldToLocal();

        var localPosition = transform.MultiplyPoint(worldPosition);
        var localNormal = transform.MultiplyVector(worldNormal);

        decal.Position = localPosition;
        decal.SetRotation(localNormal);
    }

    /// <summary>
    /// Casts up to 1000 units against Layers.MaskPhysicalObject, ignoring triggers; on a miss hit
    /// is reset to default.
    /// </summary>
    public static bool Raycast(Camera camera, Vector2 cursorPosition, out RaycastHit hit)
    {
        if (Physics.Raycast(camera.ScreenPointToRay(cursorPosition), out hit, 1000, Layers.MaskPhysicalObject, QueryTriggerInteraction.Ignore))
        {
            return true;
        }

        hit = default;
        return false;
    }

    /// <summary>
    /// Returns false when the ray misses or hits nothing under a PaintSegment, which keeps
    /// OnPointerDown from starting a drag. Only the settings panel is refreshed, not the decal
    /// list.
    /// </summary>
    private bool PlaceDecal(Vector2 position)
    {
        if (Raycast(m_camera, position, out var hit) && hit.collider.gameObject.TryGetComponentInParent(out PaintSegment segment))
        {
            ref var decal = ref ActiveDecal;
            PlaceDecal(ref decal, segment, hit.point, hit.normal);
            ApplyDecal();
            RefreshDecalSettingsUI(decal);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Paints the hit part, sends that segment's changes, then Apply marks the whole selected
    /// pattern dirty and records undo.
    /// </summary>
    private bool Paint(Vector2 position)
    {
        if (Raycast(m_camera, position, out var hit) && hit.collider.gameObject.TryGetComponentInParent(out PaintSegment segment))
        {
            ApplyPaint(segment, hit.collider, hit.point);
            segment.SendClientChanges();
            Apply(true, 0xFF);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Checked in this order: a non-interior GridModule is painted on the active layers, or with
    /// Shift through SetPattern using its OrientedExteriorDirection; otherwise a PaintElement;
    /// otherwise every element listed by a PaintElementReference.
    /// </summary>
    private void ApplyPaint(PaintSegment segment, Collider collider, Vector3 point)
    {
        bool group = IsPaintGroupModifierPressed;

        var module = collider.GetComponentInParent<GridModule>();
        if (module != null && !module.IsInteriorModule)
        {
            if (group)
            {
                segment.SetPattern((byte)m_selectedPattern, ActivePaintLayers, module.OrientedExteriorDirection);
            }
            else
            {
                segment.SetModulePattern(module, (byte)m_selectedPattern, ActivePaintLayers);
            }
            return;
        }

        var element = collider.GetComponentInParent<PaintElement>();
        if (element != null)
        {
            ApplyElementPaint(segment, element, group);
            return;
        }

        if (collider.gameObject.TryGetComponentInParent<PaintElementReference>(out var reference))
        {
            foreach (var paintableElement in reference.Elements)
                ApplyElementPaint(segment, paintableElement, group);
        }
    }

    /// <summary>
    /// Finds every segment item bound to this element; with grouping it calls SetPattern for the
    /// item's decal layer, else it sets the pattern on that item alone.
    /// </summary>
    void ApplyElementPaint(PaintSegment segment, PaintElementBase element, bool paintGroup)
    {
        for (var i = 0; i < segment.Items.Count; ++i)
        {
            var item = segment.Items[i];
            if (item.Element == element)
            {
                if (paintGroup)
                {
                    segment.SetPattern((byte)m_selectedPattern, item.DecalLayer, default);
                }
                else
                {
                    segment.SetItemPattern(i, (byte)m_selectedPattern);
                }
            }
        }
    }

    /// <summary>
    /// Paints every segment under the palette with the selected pattern on all layers and axes and
    /// sends each segment's changes.
    /// </summary>
    public void ApplyPaintDrillship()
    {
        foreach (var seg in m_palette.GetComponentsInChildren<PaintSegment>())
        {
            seg.SetPattern((byte)m_selectedPattern, PaintDecalLayer.All, AxisFlags.All);
            seg.SendClientChanges();
            Apply(true, 0xFF);
        }
    }

    public void ApplyPaintSegment()
    {
        ApplyPaintSegment(PaintDecalLayer.All, AxisFlags.All);
    }

    /// <summary>
    /// Paints the wagon at m_segmentIndex; the helpers below only choose which layers.
    /// </summary>
    public void ApplyPaintSegment(PaintDecalLayer layers, AxisFlags moduleFlags = AxisFlags.All)
    {
        var seg = m_wagons[m_segmentIndex].Wagon.GetComponent<PaintSegment>();

        seg.SetPattern((byte)m_selectedPattern, layers, moduleFlags);
        seg.SendClientChanges();

        Apply(true, 0xFF);
    }

    public void ApplyPaintModules()
    {
        ApplyPaintSegment(PaintDecalLayer.Exterior | PaintDecalLayer.Interior | PaintDecalLayer.Guts);
    }

    public void ApplyPaintHull()
    {
        ApplyPaintSegment(PaintDecalLayer.Hull);
    }

    public void ApplyPaintDrill()
    {
        ApplyPaintSegment(PaintDecalLayer.Drill);
    }

    public void ApplyPaintWings()
    {
        ApplyPaintSegment(PaintDecalLayer.Wings);
    }

    public void ApplyPaintExterior()
    {
        ApplyPaintSegment(PaintDecalLayer.Exterior);
    }

    public void ApplyPaintInterior()
    {
        ApplyPaintSegment(PaintDecalLayer.Interior);
    }

    public void ApplyPaintGuts()
    {
        ApplyPaintSegment(PaintDecalLayer.Guts);
    }

    /// <summary>
    /// Shortcuts are ignored while the selected object contains a text field, so typing a paintjob
    /// name or tag does not trigger them.
    /// </summary>
    void HandleGlobalInput()
    {
        if (EventSystem.current.currentSelectedGameObject != null && EventSystem.current.currentSelectedGameObject.GetComponentInChildren<TMP_InputField>())
        {
            return;
        }

        if (m_move.action.WasPressedThisFrame())
        {
            var dir = m_move.action.ReadValue<Vector2>();

            // The Input System's default press point serves as dead zone: horizontal steps wagons,
            // vertical steps locations with up going to the previous one.
            if (dir.x > InputSystem.settings.defaultButtonPressPoint)
            {
                SetSegment(m_segmentIndex + 1);
            }
            else if (dir.x < -InputSystem.settings.defaultButtonPressPoint)
            {
                SetSegment(m_segmentIndex - 1);
            }
            else if (dir.y > InputSystem.settings.defaultButtonPressPoint)
            {
                SelectNextLocation(false, true);
            }
            else if (dir.y < -InputSystem.settings.defaultButtonPressPoint)
            {
                SelectNextLocation(true, true);
            }
        }

        // The controller-mapped undo and redo actions count only when their active control is not
        // on a keyboard.
        if (m_undo.action.triggered || (m_controllerUndo.action.triggered && m_controllerUndo.action.activeControl.device is not Keyboard))
        {
            Undo();
        }

        if (m_redo.action.triggered || (m_controllerRedo.action.triggered && m_controllerRedo.action.activeControl.device is not Keyboard))
        {
            Redo();
        }

        if (m_help.action.triggered)
        {
            m_helpUi.gameObject.SetActive(!m_helpUi.gameObject.activeSelf);
        }

        if (m_cancel.action.triggered && m_ui.gameObject.activeInHierarchy)
        {
            m_controller.gameObject.SetActive(false);
        }

        if (m_zoom.action.triggered)
        {
            // Toggles around the midpoint: with 30 and 10 as the two distances, anything above 20
            // snaps to 10 and anything else returns to 30.
            m_distance = m_distance > ((m_defaultDistance + m_zoomInDistance) * 0.5f) ? m_zoomInDistance : m_defaultDistance;
        }

        // Stick or key rotation only; pointer rotation is handled in OnPointerMove. Full
        // deflection turns 90 degrees per second times sensitivity, and the direction is inverted
        // while the first location is selected.
        if (!(m_rotate.action.activeControl is Pointer))
        {
            float multiplier = m_selectedLocation == m_cameraLocations.At(0) ? -1f : 1f;
            var rotation = m_rotate.action.ReadValue<Vector2>() * Time.deltaTime * 90f;
            m_localAzimuth = Mathf.Clamp(m_localAzimuth + multiplier * rotation.x * m_sensitivity, Limits.MinAzimuthEffective, Limits.MaxAzimuthEffective);
            m_globalElevation = Mathf.Clamp(m_globalElevation + multiplier * rotation.y * m_sensitivity, Limits.MinElevation, Limits.MaxElevation);
        }

        if (m_advanced.action.triggered)
        {
            SetAdvancedMode(!m_advancedMode.activeSelf);
        }
    }

    public void CopyDecal()
    {
        GUIUtility.systemCopyBuffer = ActiveDecal.WriteToString();
    }

    /// <summary>
    /// A target past the current index is reduced by one because the item leaves its old slot
    /// first: dropping decal 0 of A, B, C at slot 3 moves it to index 2.
    /// </summary>
    public void DropDecal(DropEventData data)
    {
        int currentIndex = data.Item.GetSiblingIndex();
        int targetIndex = data.TargetIndex > currentIndex ? data.TargetIndex - 1 : data.TargetIndex;

        data.Item.SetSiblingIndex(targetIndex);

        ArrayHelper.Move(ActivePattern.Decals, currentIndex, targetIndex);

        m_selectedDecal = targetIndex;
        RefreshDecalUI();

        ApplyDecal();
    }

    /// <summary>
    /// Same index adjustment as DropDecal, applied to the active decal's gradient.
    /// </summary>
    public void DropDecalColor(DropEventData data)
    {
        int currentIndex = data.Item.GetSiblingIndex();
        int targetIndex = data.TargetIndex > currentIndex ? data.TargetIndex - 1 : data.TargetIndex;

        data.Item.SetSiblingIndex(targetIndex);

        ArrayHelper.Move(ActiveDecal.Gradient, currentIndex, targetIndex);

        RefreshDecalUI();
        ApplyDecal();
    }

    /// <summary>
    /// Source and target become flat indices from their rows and columns; the flat move subtracts
    /// one when moving forward. A move between rows grows the target row and shrinks the source
    /// row, which is removed if it empties.
    /// </summary>
    public void DropCoatingColor(DropEventData data)
    {
        int currentIndex = data.Item.GetSiblingIndex();
        int targetIndex = data.TargetIndex > currentIndex ? data.TargetIndex - 1 : data.TargetIndex;
        int currentRowIndex = data.Item.parent.parent.GetSiblingIndex();
        int targetRowIndex = data.TargetContainer.parent.GetSiblingIndex();

        data.Item.SetSiblingIndex(targetIndex);

        ref var coating = ref ActivePattern.Coating;

        int currentColorIndex = coating.Color.GetColorIndex(currentRowIndex, currentIndex);
        int insertIndex = coating.Color.GetColorIndex(targetRowIndex, data.TargetIndex);
        ArrayHelper.Move(coating.Color.Colors, currentColorIndex, insertIndex > currentColorIndex ? insertIndex - 1 : insertIndex);
        if(currentRowIndex != targetRowIndex)
        {
            ++coating.Color.Widths[targetRowIndex];
            if(--coating.Color.Widths[currentRowIndex] == 0)
            {
                ArrayHelper.RemoveAt(ref coating.Color.Widths, currentRowIndex);
            }
        }

        RefreshCoatingUI();
        ApplyCoating();
    }

    /// <summary>
    /// Moves a row's colors as one block. A forward move is turned into a backward move of the rows
    /// in between: widths 2, 1 and 3 with row 0 dropped at slot 2 moves row 1's single color to the
    /// front, then Widths become 1, 2 and 3.
    /// </summary>
    public void DropCoatingColorRow(DropEventData data)
    {
        int currentIndex = data.Item.GetSiblingIndex();
        int targetIndex = data.TargetIndex > currentIndex ? data.TargetIndex - 1 : data.TargetIndex;

        data.Item.SetSiblingIndex(targetIndex);

        ref var coating = ref ActivePattern.Coating;

        int currentColorIndex = coating.Color.GetColorIndex(currentIndex, 0);
        int targetColorIndex = coating.Color.GetColorIndex(data.TargetIndex, 0);
        int rowColorCount = coating.Color.Widths[currentIndex];
        if(targetColorIndex > currentColorIndex)
        {
            int diff = targetColorIndex - currentColorIndex - rowColorCount;
            targetColorIndex = currentColorIndex;
            currentColorIndex += rowColorCount;
            rowColorCount = diff;
        }
        // The temporary buffer is freed by the using block; Array.Copy handles the overlapping
        // shift as if it copied through a temporary array.
        using (var colorsToMove = new NativeArray<Color>(rowColorCount, Allocator.Temp, NativeArrayOptions.UninitializedMemory))
        {
            NativeArray<Color>.Copy(coating.Color.Colors, currentColorIndex, colorsToMove, 0, rowColorCount);
            Array.Copy(coating.Color.Colors, targetColorIndex, coating.Color.Colors, targetColorIndex + rowColorCount, currentColorIndex - targetColorIndex);
            NativeArray<Color>.Copy(colorsToMove, 0, coating.Color.Colors, targetColorIndex, rowColorCount);
        }

        ArrayHelper.Move(coating.Color.Widths, currentIndex, targetIndex);

        RefreshCoatingUI();
        ApplyCoating();
    }

    /// <summary>
    /// Returns true only when a new state was added. Returns false when recording is off during a
    /// refresh, when it is deferred because a mouse button is held or the color picker is open, or
    /// when the snapshot equals the current entry.
    /// </summary>
    public bool RecordPatternUndo()
    {
        if(!m_allowRecordUndo)
        return false;

        if (IsMousePressed || m_colorPickerUi.isActiveAndEnabled)
        {
            // holding down a mouse button while making changes(usually due to dragging a slider), undo will be recorded once all mouse buttons are released.
            // this prevents recording lots of usless history that the user has to step through to get back to the original state.
            m_recordUndoPending = true;
            return false;
        }
        m_recordUndoPending = false;

        PaintUndoState state;

        state.PatternIndex = m_selectedPattern;
        state.DecalIndex = m_selectedDecal;
        state.SerializedPattern = ActivePattern.WriteToString();
        state.SegmentsPaint = new List<DataPaintSegment>();
        // Each snapshot saves every paint segment under the palette, so its size grows with the
        // number of segments.
        foreach (var segment in m_palette.GetComponentsInChildren<PaintSegment>())
        {
            state.SegmentsPaint.Add(segment.Save() as DataPaintSegment);
        }

        // An empty history always takes the state; otherwise it is added only when Equals reports
        // a difference from the current entry.
        if (m_history.Count == 0 || !state.Equals(m_history.Current))
        {
            m_history.Add(state);
            DebugLog($"Undo recorded");

            return true;
        }
        else
        {
            DebugLog($"Undo record skipped, no data change");
        }

        return false;
    }

    void DebugLog(string str)
    {
        if (DevMode.Enabled) { Debug.Log(str); }
    }

    /// <summary>
    /// Steps back one entry and applies it through ApplyUndoState; does nothing at the oldest
    /// entry.
    /// </summary>
    public void Undo()
    {
        if (m_history.CanGoBack)
        {
            m_history.GoBack();
            ApplyUndoState(m_history.Current);
        }
    }

    /// <summary>
    /// Steps forward one entry and applies it; does nothing at the newest entry.
    /// </summary>
    public void Redo()
    {
        if (m_history.CanGoForward)
        {
            m_history.GoForward();
            ApplyUndoState(m_history.Current);
        }
    }

    /// <summary>
    /// Reacts only when the pointer is over this object itself rather than a child; a scroll of 1
    /// with speed 1.2 shortens the distance by 1.2, clamped to Limits.
    /// </summary>
    void IScrollHandler.OnScroll(PointerEventData eventData)
    {
        if (eventData.pointerEnter == gameObject)
        {
            m_distance = MathUtil.Clamp(m_distance + (m_zoomSpeed * -eventData.scrollDelta.y), Limits.MinDistance, Limits.MaxDistance);
        }
    }

    void IPointerMoveHandler.OnPointerMove(PointerEventData eventData)
    {
        // Pointer rotation uses the raw delta without Time.deltaTime, unlike the stick path in
        // HandleGlobalInput.
        if (m_rotating && Input.GetMouseButton(1))
        {
            m_localAzimuth = Mathf.Clamp(m_localAzimuth + eventData.delta.x * m_sensitivity, Limits.MinAzimuthEffective, Limits.MaxAzimuthEffective);
            m_globalElevation = Mathf.Clamp(m_globalElevation + eventData.delta.y * m_sensitivity, Limits.MinElevation, Limits.MaxElevation);
        }

        // A decal drag or paint drag continues on every move and ends as soon as its button is
        // released or its mode stops being active.
        if (m_moving)
        {
            if (Input.GetMouseButton(0) && IsDecalPlacementActive)
            {
                PlaceDecal(eventData.position);
            }
            else
            {
                m_moving = false;
            }
        }

        if (m_painting)
        {
            if (Input.GetMouseButton(0) && IsApplyPaintActive)
            {
                Paint(eventData.position);
            }
            else
            {
                m_painting = false;
            }
        }
    }

    /// <summary>
    /// Presses count only when the raycast hit this object, so clicks on panels above it are
    /// ignored. A drag state starts only when its first action hit a segment.
    /// </summary>
    void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Right && eventData.pointerCurrentRaycast.gameObject == gameObject)
        {
            m_rotating = true;
        }

        if (eventData.button == PointerEventData.InputButton.Left && eventData.pointerCurrentRaycast.gameObject == gameObject)
        {
            if (IsDecalPlacementActive && PlaceDecal(eventData.position))
            {
                m_moving = true;
            }
        }

        if (eventData.button == PointerEventData.InputButton.Left && eventData.pointerCurrentRaycast.gameObject == gameObject)
        {
            if (IsApplyPaintActive && Paint(eventData.position))
            {
                m_painting = true;
            }
        }
    }

    /// <summary>
    /// Clears the drag states on release wherever the pointer is, so a drag cannot stay active
    /// after the button comes up.
    /// </summary>
    void IPointerUpHandler.OnPointerUp(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Right)
        {
            m_rotating = false;
        }

        if (eventData.button == PointerEventData.InputButton.Left)
        {
            m_moving = false;
            m_painting = false;
        }
    }
}
