using HighlightingSystem;
using TMPro;
using UnityEngine;

/// <summary>
/// UI for selecting and configure helper drone.
/// </summary>
public class HelperDroneSelectUi : HelperDroneBaseUi
{
    /// <summary>
    /// Highlight color of active helper drone parts.
    /// </summary>
    [Tooltip("Highlight color")]
    public Color HighlightColor = new Color(1f, 0.663f, 0f, 1f);

    /// <summary>
    /// True if this UI should deactivate when drone is called.
    /// </summary>
    [SerializeField] protected bool m_deactivateAppAfterCall;

    /// <summary>
    /// Currently active helper drone app.
    /// </summary>
    private HelperDroneCallApp m_app;

    /// <summary>
    /// Preview copy of selected drone.
    /// </summary>
    private GameObject m_preview;

    /// <summary>
    /// Reusable color variable.
    /// </summary>
    private MaterialPropertyBlock m_block;

    /// <summary>
    /// Player input object.
    /// </summary>
    private ToolbarInput m_input;

    /// <summary>
    /// Highlighter on drone module body.
    /// </summary>
    private Highlighter m_moduleHighlight;

    /// <summary>
    /// Highlighter on drone.
    /// </summary>
    private Highlighter m_droneHighlight;

    private void OnEnable()
    {
        SetPreview(m_selectedModule);
        EnableHighlight(m_selectedModule);
    }

    private void OnDisable()
    {
        SetPreview(null);
        DisableHighlight();
    }

    private void Update()
    {
        if (TryRefreshDrones())
        {
            if (!m_callableDrones.Contains(m_selectedModule))
            {
                SelectModule(null);
            }

            HandleInput();

            // Select different drone.
            if (m_selectedModule == null || !CanActivate(m_selectedModule.Module))
            {
                DisableHighlight();
                SelectNextItem(true, true);
            }

            if (m_selectedModule != null)
            {
                EnableHighlight(m_moduleHighlight);
                Title.SetTextValue(m_selectedModule.DroneName);
                UpdatePreviewPlacement();
            }
            else
            {
                Title.SetTextValue(string.Empty);
            }
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Attempts to activate UI and drone call.
    /// </summary>
    /// <param name="app">Owner application.</param>
    public void Activate(HelperDroneCallApp app)
    {
        m_app = app;
        if (TryRefreshDrones())
        {
            gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Attempts to refresh drillship and drone modules.
    /// </summary>
    /// <returns>True if drill has callable drones.</returns>
    private bool TryRefreshDrones()
    {
        if (m_app.User.TryCacheComponent(out m_input)
            && m_app.User.ActiveToolItem == m_input.HandComputerItem
            && m_app.TryGetDrillship(out TrainCore drillship))
        {
            RefreshModules(drillship);
            return m_callableDrones.Count > 0;
        }

        return false;
    }

    /// <summary>
    /// Handles player input.
    /// </summary>
    private void HandleInput()
    {
        if (m_app.User.ToolInput.HasInput)
        {
            int direction = 0;
            bool first = false;
            if (m_app.User.ToolInput.NextAmmo.triggered)
            {
                direction = 1;
                first = m_app.User.ToolInput.NextAmmo.WasPressedThisFrame();
            }
            else if (m_app.User.ToolInput.PreviousAmmo.triggered)
            {
                direction = -1;
                first = m_app.User.ToolInput.PreviousAmmo.WasPressedThisFrame();
            }

            if (direction != 0)
            {
                SelectNextItem(direction > 0, first);
            }
        }

        if (CanCallDrone && m_app.User.ToolInput.HasInput)
        {
            if (m_app.User.ToolInput.Fire.triggered && TryGetPlacement(m_app, out VerticalPlacement placement))
            {
                CallSelectedDrone(placement, false);
            }
            else if (m_app.User.ToolInput.AltFire.triggered && TryGetPlacement(m_app, out placement))
            {
                CallSelectedDrone(placement, true);
            }
        }
    }

    /// <summary>
    /// Calls currently selected helper drone.
    /// </summary>
    /// <param name="placement">Drone placement.</param>
    /// <param name="alternativeCall">Alternative call.</param>
    protected void CallSelectedDrone(VerticalPlacement placement, bool alternativeCall)
    {
        m_selectedModule.Module.Call.RequestDrone(placement, alternativeCall);

        if (m_deactivateAppAfterCall)
        {
            m_app.IsOn = false;
        }
    }

    /// <inheritdoc/>
    public override void SelectModule(HelperDroneModuleUi value)
    {
        DisableHighlight();
        base.SelectModule(value);
        EnableHighlight(m_selectedModule);
        if (isActiveAndEnabled)
        {
            SetPreview(m_selectedModule);
        }
    }

    /// <summary>
    /// Attempts to display copy of selected drone as preview.
    /// </summary>
    /// <param name="module">Selected module, or null.</param>
    private void SetPreview(HelperDroneModuleUi module)
    {
        if (m_preview != null)
        {
            Destroy(m_preview);
            m_preview = null;
        }

        if (module != null && module.Module.Drone != null)
        {
            m_preview = module.Module.Call.PreviewPrefab.gameObject.InstantiatePreview(m_app.User.transform, Layers.Ghost);
            m_preview.name = "DronePreview";
            m_preview.SetActive(false);
        }
    }

    /// <summary>
    /// Attempts to update preview placement and color.
    /// </summary>
    private void UpdatePreviewPlacement()
    {
        if (m_preview != null && m_selectedModule.Module.Drone != null)
        {
            if (CanCallDrone)
            {
                m_block ??= new MaterialPropertyBlock();

                if (TryGetPlacement(m_app, out VerticalPlacement placement))
                {
                    placement.Transform.AssignTo(m_preview.transform);
                    m_block.SetColor(ShaderPropertyID._BaseColor, PreviewColorDefault);
                }
                else
                {
                    var aimingRay = m_app.User.AimingRay;
                    if (placement.Position == default && placement.Rotation == 0.0f)
                    {
                        var rotation = Quaternion.LookRotation(Vector3.Cross(m_app.User.transform.right, Vector3.up), Vector3.up);
                        var position = m_app.User.transform.position + aimingRay.direction * MaxDistance;
                        m_preview.transform.SetPositionAndRotation(position, rotation);
                    }
                    else
                    {
                        placement.Transform.AssignTo(m_preview.transform);
                    }

                    m_block.SetColor(ShaderPropertyID._BaseColor, PreviewColorFail);
                }

                m_preview.SetPreviewColor(m_block);
                m_preview.SetActive(true);
            }
            else
            {
                m_preview.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Applies highlight to module and drone.
    /// </summary>
    /// <param name="module">Selected module, or null.</param>
    private void EnableHighlight(HelperDroneModuleUi module)
    {
        if (module != null)
        {
            m_moduleHighlight = module.Module.PackableModule.Animator.gameObject.GetOrAddComponent<Highlighter>();
            EnableHighlight(m_moduleHighlight);

            if (module.Module.Drone != null)
            {
                m_droneHighlight = module.Module.Drone.gameObject.GetOrAddComponent<Highlighter>();
                EnableHighlight(m_droneHighlight);
            }
        }
    }

    /// <summary>
    /// Applies highlight to part.
    /// </summary>
    /// <param name="highlighter">Component reference.</param>
    private void EnableHighlight(Highlighter highlighter)
    {
        highlighter.ConstantOnImmediate(HighlightColor);
        highlighter.enabled = true;
    }

    /// <summary>
    /// Removes highlight on part.
    /// </summary>
    private void DisableHighlight()
    {
        if (m_moduleHighlight != null)
        {
            m_moduleHighlight.enabled = false;
            m_moduleHighlight = null;
        }

        if (m_droneHighlight != null)
        {
            m_droneHighlight.enabled = false;
            m_droneHighlight = null;
        }
    }

    /// <summary>
    /// Attempts to calculate valid drone placement data.
    /// </summary>
    /// <param name="app">Helper drone call app.</param>
    /// <param name="placement">On success, gets placement.</param>
    /// <returns>True if placement is valid.</returns>
    protected bool TryGetPlacement(HelperDroneCallApp app, out VerticalPlacement placement)
    {
        var layerMask = Layers.MaskToolRaycast | Layers.GetMask(Layers.Ghost);
        var raycastRay = app.User.AimingRay;
        return TryGetPlacement(raycastRay, layerMask, app.User.transform.position, out placement) && HasVisibility(raycastRay, placement, layerMask);
    }

    /// <summary>
    /// Checks if open space connects selected drone and target position.
    /// </summary>
    /// <param name="raycastRay">Raycast ray used to get target position.</param>
    /// <param name="placement">Selected position.</param>
    /// <param name="raycastMask">Raycast mask for visibility check.</param>
    /// <returns>True if open space connects those two positions.</returns>
    private static bool HasVisibility(Ray raycastRay, VerticalPlacement placement, LayerMask raycastMask)
    {
        var deltaPos = placement.Position - raycastRay.origin;
        var deltaMagn = deltaPos.magnitude;
        var deltaDir = deltaPos / deltaMagn;
        return !Physics.Raycast(raycastRay.origin, deltaDir, deltaMagn - 0.5f, raycastMask, QueryTriggerInteraction.Ignore);
    }
}
