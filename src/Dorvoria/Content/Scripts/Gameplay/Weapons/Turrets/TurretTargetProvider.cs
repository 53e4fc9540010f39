using UnityEngine;

/// <summary>
///     Simple provider of target for a turret.
/// </summary>
public class TurretTargetProvider : MonoBehaviour
{
    [Tooltip("Target hint for a Turret component")] Target m_target;

    public Target Target
    {
        get { return m_target; }
        set { m_target = value; }
    }
}
