using System.Collections.Generic;
using UnityEngine;

/// <summary>
///  Aggregate defense structures spawned on a train and provide access to common resources.
/// </summary>
public class DefenseSystem : MonoBehaviour
{
    [NotNull]
    [SerializeField]
    [Tooltip("Online cargo used by defense structures")]
    private OnlineCargo m_onlineCargo;

    private HashSet<Turret> m_turrets = new HashSet<Turret>();

    /// <summary>
    ///  A cargo node used by the defense system to store fuel and load ammo.
    /// </summary>
    public OnlineCargo Cargo
    {
        get {
            return m_onlineCargo;
        }
    }
    public void Register(Turret turret)
    {
        m_turrets.Add(turret);
    }

    public void Unregister(Turret turret)
    {
        m_turrets.Remove(turret);
    }

    /// <summary>
    ///  Set of weapons.
    /// </summary>
    [Display]
    public HashSetReader<Turret> Turrets
    {
        get {
            return m_turrets;
        }
    }
}
