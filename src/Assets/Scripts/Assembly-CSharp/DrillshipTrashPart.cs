using UnityEngine;
using UnityEngine.Networking;

/// <summary>Wreck part of a destroyed drillship (spawned by <see cref="DrillshipTrash"/>): scrap to mine at the landing site where it fell.</summary>
public class DrillshipTrashPart : NetworkBehaviour, IPersistentBehaviour<DataDrillshipTrashPart>
{
    [NotNull, SerializeField, Tooltip("Deposit mined to scrap the part")]
    private ScrappablePart m_scrappable;

    private LandingSite m_landingSite;

    public static OrderedHashSet<DrillshipTrashPart>.Reader Instances => TrackingHandler<DrillshipTrashPart>.Instances;

    public ScrappablePart Scrappable => m_scrappable;

    /// <summary>Landing site where the drillship was wrecked.</summary>
    public LandingSite LandingSite => m_landingSite;

    private void OnEnable()
    {
        TrackingHandler<DrillshipTrashPart>.AddInstance(this);
    }

    private void OnDisable()
    {
        TrackingHandler<DrillshipTrashPart>.RemoveInstance(this);
    }

    /// <summary>Called on the part spawned from the wreck of the drillship.</summary>
    public void OnSpawn(Drillship drillship)
    {
        m_landingSite = drillship != null && drillship.TryGetComponent(out Train train) ? train.Location : null;
        if (m_landingSite == null)
            AssignClosestLandingSite();
    }

    public void AssignClosestLandingSite()
    {
        var closest = new ClosestHelper<LandingSite>(transform.position);
        foreach (var site in LandingSite.Instances)
            closest.Include(site);
        m_landingSite = closest.Result;
    }

    /// <summary>Item the part yields when scrapped, the part being a wreck part of the drillship.</summary>
    public ItemDefinition GetScrapItem(TrainWagons drillship) => m_scrappable.Ore;

    void IPersistentBehaviourBase<DataDrillshipTrashPart>.Save(DataDrillshipTrashPart data)
    {
        data.LandingSite = m_landingSite.SaveReference();
    }

    void IPersistentBehaviour<DataDrillshipTrashPart>.Load(DataDrillshipTrashPart data)
    {
        m_landingSite = data.LandingSite.LoadReference<LandingSite>();
    }
}
