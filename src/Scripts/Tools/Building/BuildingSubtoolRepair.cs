/*
 * Repairs modules with repair kits over the network. StartRepairing and StopRepairing set a local
 * flag and send commands; the start handler accepts only a damaged Health with a kit and stores
 * it. While the server holds a target, Update heals it each frame through Repair until that
 * returns false, then clears the target. m_isRepairing is serialized, so clients follow the
 * server's state.
 */
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Repairs a damaged module with repair kits from the building inventory: the server heals it at the kit's speed
/// and uses up the kits' health, until the module is repaired, the kits run out or the user stops.
/// </summary>
public class BuildingSubtoolRepair : NetworkBehaviour
{
    private static readonly CommandCall<BuildingSubtoolRepair, NetworkIdentity, RepairKitItemDefinition> m_cmdStart =
        new CommandCall<BuildingSubtoolRepair, NetworkIdentity, RepairKitItemDefinition>((comp, data) => comp.OnCmdStart(data.Item1, data.Item2));

    private static readonly CommandCall<BuildingSubtoolRepair> m_cmdStop =
        new CommandCall<BuildingSubtoolRepair>((comp, data) => comp.SetRepairing(null, null));

    private BuildingTool m_tool;
    private Health m_target;
    private RepairKitItemDefinition m_repairKit;
    private bool m_isRepairing;

    public BuildingTool Tool => m_tool != null ? m_tool : m_tool = GetComponentInParent<BuildingTool>();

    public bool IsRepairing => m_isRepairing;

    public void StartRepairing(Health health, RepairKitItemDefinition repairKit)
    {
        // The flag is set at once for the local user; the next serialized state from the server
        // overwrites it.
        m_isRepairing = true;
        m_cmdStart.CallCommand(this, health.GetComponentInParent<NetworkIdentity>(), repairKit);
    }

    public void StopRepairing()
    {
        m_isRepairing = false;
        m_cmdStop.CallCommand(this);
    }

    private void OnCmdStart(NetworkIdentity target, RepairKitItemDefinition repairKit)
    {
        // StartRepairing sends the NetworkIdentity found above the Health; here the Health is
        // searched below that identity.
        var health = target != null ? target.GetComponentInChildren<Health>() : null;
        // An invalid target or a missing kit clears the repair instead of starting it.
        SetRepairing(health != null && health.IsDamaged && repairKit != null ? health : null, repairKit);
    }

    private void SetRepairing(Health target, RepairKitItemDefinition repairKit)
    {
        m_target = target;
        m_repairKit = repairKit;
        m_isRepairing = target != null;
        // Marks every dirty bit, so OnSerialize sends the new flag.
        SetDirtyBit(uint.MaxValue);
    }

    private void Update()
    {
        // Only the server heals.
        if (NetworkServer.active && m_target != null && !Repair(Time.deltaTime))
            SetRepairing(null, null);
    }

    // Heals the target by what the kits give this frame; false when the repair is over.
    private bool Repair(float deltaTime)
    {
        // The repair ends on death, full health or a target beyond the build radius from the
        // user's aim origin.
        if (m_target.IsDead || !m_target.IsDamaged || (m_target.transform.position - Tool.User.AimOrigin.Position).sqrMagnitude > Tool.BuildRadius * Tool.BuildRadius)
            return false;

        // With RepairSpeed 20 and a 0.05 s frame, 1 HP is asked for, capped by the missing HP;
        // with RepairHP 100 that takes 0.01 kit.
        float hp = Mathf.Min(m_repairKit.RepairSpeed * deltaTime, m_target.MaxHP - m_target.CurrentHP);
        float usedKits = -Tool.Inventory.ChangeHealthStat(m_repairKit, -hp / m_repairKit.RepairHP);
        if (usedKits <= 0f)
            return false;

        // Level is a fraction of MaxHP: 0.01 kit × 100 HP / 200 MaxHP raises it by 0.005.
        m_target.SetHealthLevel(m_target.Level + usedKits * m_repairKit.RepairHP / m_target.MaxHP, Tool.User.gameObject, DamageType.Healing);
        return m_target.IsDamaged;
    }

    public override bool OnSerialize(NetworkWriter writer, bool initialState)
    {
        writer.WriteBool(m_isRepairing);
        return true;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        m_isRepairing = reader.ReadBool();
    }
}
