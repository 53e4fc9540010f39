using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Synchronize <see cref="HelperTurretDroneModule.RequestedWeapon"/> on clients. It must be triggered only from server.
/// </summary>
public class ItemDisplayPanelTurretSync : ItemDisplayPanelSync
{
	[SerializeField, NotNull]
	private HelperTurretDroneModule m_turretModule;

	protected override void Deserialize(NetworkReader reader)
	{
		base.Deserialize(reader);
		m_turretModule.OnRequestedWeaponChanged();
	}
}
