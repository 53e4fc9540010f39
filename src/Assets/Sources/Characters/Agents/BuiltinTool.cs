/*
 * Tool user with one fixed tool, a fixed aim origin and no inventory, which refreshes the active
 * tool animator on enable and on disable.
 */
using JetBrains.Annotations;
using UnityEngine;

public class BuiltinTool : ToolUser
{
    [Header("Builtin data")]
    [Tooltip("Active tool")]
    [NotNull]
    [SerializeField]
    private Tool m_tool;

    [Tooltip("Position from which is the agent aiming, camera for players, arbitrary location for AI agents")]
    [NotNull]
    [SerializeField]
    private Transform m_aimOrigin;

    /// <summary>
    /// There is no inventory, so callers of Inventory get null.
    /// </summary>
    public override InventoryBase Inventory => null;

    public override Tool ActiveTool => m_tool;

    public override QTransform AimOrigin => m_aimOrigin;

    private void OnEnable()
    {
        SetActiveToolAnimator();
    }

    private void OnDisable()
    {
        SetActiveToolAnimator();
    }
}
