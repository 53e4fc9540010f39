/*
 * Each frame on the local player, casts a ray from m_raycastSource and takes the IUseComponent on
 * the hit object or its parents. It asks for that component's UseState and colors a highlight by
 * the state. On interact input it calls Use with this game object. Highlighters are kept in a list
 * so they can be switched off when the target or its state changes, or when the handler is
 * disabled or destroyed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Serialization;
using UnityEngine.InputSystem;
using HighlightingSystem;

/// <summary>
/// Component for processing local player logic for using objects like a button.
/// Tools are responsible for using itself and this class uses them.
/// </summary>
public class UseHandler : NetworkBehaviour
{
    [SerializeField, FormerlySerializedAs("UseDistance"), Tooltip("Distance at which objects to use are detected")] private float m_useDistance = 3;
    [NotNull, SerializeField, Tooltip("Transform which is used for tool raycasts, usually camera."), FormerlySerializedAs("RaycastSource")] private Transform m_raycastSource;
    [SerializeField, FormerlySerializedAs("HighlightColor"), Tooltip("Color when target can be used")] private Color m_useColor = Color.green;
    [SerializeField, Tooltip("Color when target cannot be used")] private Color m_inaccessibleColor = Color.red;
    [SerializeField, Tooltip("Color when target is disabled")] private Color m_disabledColor;
    [SerializeField, Tooltip("When true, highlighter highlights objects through walls")] private bool m_highlighterSeeThrough = true;

    [SerializeField] private InputComponent m_input;
    [NotNull, SerializeField] private InputActionReference m_interact;
    [NotNull, SerializeField] private InputActionReference m_interactEmptyHands;

    private IUseComponent m_selection;
    private List<Highlighter> m_highlights = new List<Highlighter>(16);
    private UseState m_state;
    private Tools m_tools;
    /// <summary>
    /// Also true when the object has no Tools component.
    /// </summary>
    public bool HasEmptyHands => m_tools == null || m_tools.ActiveToolItem == null;

    #region Unity

    private void Awake()
    {
        m_tools = GetComponent<Tools>();
    }

    private void OnDestroy()
    {
        RemoveHighlight();
    }

    private void OnDisable()
    {
        RemoveHighlight();
        m_selection = null;
    }

    private void Update()
    {
        // only local player
        if (isLocalPlayer)
        {
            UpdateSelection();

            // Use is called whatever m_state is; the highlight state does not gate it.
            if (m_selection != null && m_input != null && m_input.HasInput)
            {
                // The general interact action always works; the empty-hands action counts only
                // without an active tool.
                if (IsTriggerred(m_interact.action) || (IsTriggerred(m_interactEmptyHands.action) && HasEmptyHands))
                {
                    m_selection.Use(gameObject);
                }
            }
        }
    }

    private bool IsTriggerred(InputAction action)
    {
        if (action.triggered && action.activeControl != null)
        {
            // For buttons, only the press frame counts, so a hold or release that sets triggered
            // does not use again. Other control kinds count whenever triggered.
            return !(action.activeControl is UnityEngine.InputSystem.Controls.ButtonControl buttonControl) || buttonControl.wasPressedThisFrame;
        }
        return false;
    }

    #endregion

    private void AddHighlight(GameObject obj, UseState state)
    {
        var color = GetColor(state);
        // m_disabledColor has no initializer, so it defaults to (0,0,0,0) and disabled targets get
        // no highlight until a color is set.
        if (color != default)
        {
            // An existing Highlighter is reused; listing it lets RemoveHighlight turn it off
            // later.
            var highlight = obj.GetOrAddComponent<Highlighter>();
            highlight.SeeThrough = m_highlighterSeeThrough;
            highlight.ConstantOnImmediate(color);
            highlight.enabled = true;

            m_highlights.Add(highlight);
        }
    }

    private void RemoveHighlight()
    {
        foreach (var highlight in m_highlights)
        {
            // Skips highlighters destroyed along with their objects.
            if (highlight != null)
            {
                highlight.enabled = false;
            }
        }
        m_highlights.Clear();
    }

    private void UpdateSelection()
    {
        RaycastObject(out IUseComponent selection, out UseState state);

        // The highlight is rebuilt only on change, not every frame.
        if (selection != m_selection || state != m_state)
        {
            RemoveHighlight();
            m_selection = selection;
            m_state = state;

            if (m_selection != null)
            {
                AddHighlight(m_selection.Highlight, m_state);
            }
        }
    }

    private void RaycastObject(out IUseComponent useComponent, out UseState useState)
    {
        // To be selected, a target must be hit within m_useDistance and carry an IUseComponent. If
        // that component is a Behaviour, it must also be active and enabled.
        if (SubTriggerContainer.Raycast(m_raycastSource.position, m_raycastSource.forward, out _, out var hit, m_useDistance, Layers.MaskToolRaycast, QueryTriggerInteraction.Collide)
        && hit.gameObject.TryGetComponentInParent<IUseComponent>(out useComponent)
        && (!useComponent.TryCast<Behaviour>(out var component) || component.isActiveAndEnabled))
        {
            useState = useComponent.GetState(gameObject);
        }
        else
        {
            useComponent = null;
            // With a null selection, Disabled adds no highlight.
            useState = UseState.Disabled;
        }
    }

    private Color GetColor(UseState state)
    {
        switch (state)
        {
            // Covers Disabled and any other value not listed.
            default:
                return m_disabledColor;
            case UseState.Usable:
                return m_useColor;
            case UseState.Inaccessible:
                return m_inaccessibleColor;
        }
    }
}
