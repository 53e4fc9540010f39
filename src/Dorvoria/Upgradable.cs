/*
 * Times an upgrade of this object and then replaces it. On the server, StartUpgrade either begins
 * a timed upgrade through SetProgress or upgrades at once when the duration is zero or less.
 * SetProgress derives a start time from the progress, toggles the in-progress object and schedules
 * OnUpgradeFinished, which hands the object to UpgraderRegistry. The same method restores progress
 * from network data and saved games. m_version is handed to the scheduler by reference and
 * incremented whenever the pending upgrade is cancelled or the component disabled.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Serialization;

public class Upgradable : NetworkBehaviour, IPersistentBehaviour<DataUpgradable>
{
    [SerializeField]
    [Tooltip("Items consumed during upgrading process.")]
    private InventoryItem[] m_cost = EmptyArray<InventoryItem>.Value;

    [NotNull]
    [SerializeField]
    [Tooltip("Drillship upgrades required to enable upgrading.")]
    private ItemDefinition[] m_requiredUpgrades = EmptyArray<ItemDefinition>.Value;

    [SerializeField]
    [FormerlySerializedAs("m_enableDuringUpgrade")]
    [Tooltip("Object activated during upgrade process.")]
    private GameObject m_upgrading;

    [NotNull]
    [SerializeField]
    [Tooltip("Object spawned when upgrade finishes..")]
    private ItemObject m_upgrade;

    [SerializeField]
    [Tooltip("Upgrade duration in seconds.")]
    private float m_upgradeDuration = 60f;

    private bool m_isUpgrading;
    private float m_upgradeStart;
    private long m_version;
    
    /// <summary>
    /// Each of these validators treats a null array as passing.
    /// </summary>
    [Validate("Cost items must be unique and valid")]
    protected bool HasUniqueInputs =>
        m_cost == null || InventoryUniqueList.IsUnique(new InventoryReader(m_cost, m_cost.Length));

    [Validate("Cost items must be valid and EnabledInBuild (when recipe EnabledInBuild)")]
    protected bool AreInputsEnabled =>
        m_cost == null || m_cost.All(s => s.Item == null || s.Item.EnabledInBuild);

    [Validate("Cost items must have positive amount")]
    protected bool AreInputsPositive => m_cost == null || m_cost.All(s => s.Amount > 0);

    [Validate("All required upgrades must be EnabledInBuild (when recipe EnabledInBuild)")]
    protected bool AreUpgradesEnabled =>
        m_requiredUpgrades == null || m_requiredUpgrades.All(s => s == null || s.EnabledInBuild);

    public ItemObject Upgrade => m_upgrade;
    public InventoryUniqueList Cost => InventoryUniqueList.CreateUnsafe(m_cost);
    public ArrayReader<ItemDefinition> RequiredUpgrades => m_requiredUpgrades;

    [Display(80)]
    public bool IsUpgrading => m_isUpgrading;
    [Display(86)]
    public float UpgradeProgress
    {
        get
        {
            // Progress is zero when idle or with no duration, which also avoids dividing by zero.
            if (m_upgradeDuration <= 0 || !m_isUpgrading)
            {
                return 0;
            }

            // With a 60 s duration and 15 s elapsed this gives 0.25, and it holds at 1 after the
            // duration.
            return Mathf.Clamp01((Time.time - m_upgradeStart) / m_upgradeDuration);
        }
    }

    private void OnDisable()
    {
        m_isUpgrading = false;
        m_version++;
    }

    public override bool OnSerialize(NetworkWriter writer, bool initialState)
    {
        // Progress is sent as a half-precision float, so receivers rebuild the start time from a
        // slightly rounded value.
        writer.WriteHalf(UpgradeProgress);

        return true;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        // SetProgress on the receiver also reschedules or cancels the finish locally, while
        // OnUpgradeFinished acts only on the server.
        SetProgress(reader.ReadHalf());
    }

    public void StartUpgrade()
    {
        if (NetworkServer.active)
        {
            if (m_upgradeDuration > 0)
            {
                // A tiny nonzero progress is used because SetProgress treats 0 as stopping the
                // upgrade.
                SetProgress(0.001f);
            }
            else
            {
                UpgraderRegistry.Upgrade(this);
            }            
        }
    }

    public void SetProgress(float progress)
    {
        if (m_upgradeDuration <= 0)
        {
            return;
        }

        m_isUpgrading = progress > 0;
        // The start is back-dated so UpgradeProgress continues where it was: progress 0.5 with
        // duration 60 puts the start 30 s ago and schedules the finish 30 s from now.
        m_upgradeStart = Time.time - progress * m_upgradeDuration;
        if (m_upgrading != null)
        {
            m_upgrading.SetActive(m_isUpgrading);
        }

        if (m_isUpgrading)
        {
            this.OnUpdate((1 - progress) * m_upgradeDuration, OnUpgradeFinished, s => ref s.m_version);
        }
        else
        {
            // Cancelling increments m_version, the same value handed to the scheduler above.
            m_version++;
        }

        SetDirtyBit(uint.MaxValue);
    }

    private void OnUpgradeFinished(Upgradable obj)
    {
        if (NetworkServer.active)
        {
            UpgraderRegistry.Upgrade(this);
        }
    }

    void IPersistentBehaviourBase<DataUpgradable>.Save(DataUpgradable data)
    {
        // Only the progress fraction is saved, and Load turns it back into a start time and
        // remaining delay.
        data.Progress = UpgradeProgress;
    }

    void IPersistentBehaviour<DataUpgradable>.Load(DataUpgradable data)
    {
        SetProgress(data.Progress);
    }

    /// <summary>
    /// Captures the old transform's position, rotation and parent, removes the old object and
    /// instantiates m_upgrade's object in its place. With networkSpawn false, the caller must spawn
    /// the result.
    /// </summary>
    public static GameObject DefaultUpgrade(Upgradable upgradable, bool networkSpawn = true)
    {
        GameObject upgrade = upgradable.Upgrade.gameObject;
        Vector3 upgradablePosition = upgradable.transform.position;
        Quaternion upgradableRotation = upgradable.transform.rotation;
        Transform upgradableParent = upgradable.transform.parent;
        // Deactivating first runs OnDisable at once, which cancels any pending finish, because
        // Destroy only takes effect later in the frame.
        upgradable.gameObject.SetActive(false);
        Object.Destroy(upgradable.gameObject);

        GameObject newProducerObject =
            Object.Instantiate(upgrade, upgradablePosition, upgradableRotation, upgradableParent);
        if (networkSpawn)
        {
            NetworkServer.Spawn(newProducerObject);
        }

        return newProducerObject;
    }
}
