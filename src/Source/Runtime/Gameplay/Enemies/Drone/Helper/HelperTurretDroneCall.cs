/*
 * Turret variant of a drone call. It previews the prefab for the requested weapon and reports no
 * drone while a weapon swap is pending or the turret is out of ammo. It also runs PrepareDrone
 * before the base call dispatches the drone.
 */
using UnityEngine;

public class HelperTurretDroneCall : HelperDroneCall
{
	[SerializeField, NotNull]
	private HelperTurretDroneModule m_turretDroneModule;

    public override HelperDrone PreviewPrefab => m_turretDroneModule.RequestedDronePrefab.Drone;

    public override bool IsDroneAvailable => base.IsDroneAvailable && !m_turretDroneModule.IsMissingWeapon && m_turretDroneModule.Drone.HasAmmo;

    protected override void OnCmdCallDrone(VerticalPlacement target, bool alternativeCall)
	{
		m_turretDroneModule.PrepareDrone();
		base.OnCmdCallDrone(target, alternativeCall);
	}
}
