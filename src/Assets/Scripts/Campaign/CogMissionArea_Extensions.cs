/*
 * Extension methods that pick a mission location, an empty structure slot or a free landing site
 * from a span of CogMissionLocation, either at random or as the one nearest to a point. Every
 * search uses the same two rules. IsValidLocation accepts a slot only if it is empty and its tags
 * contain every requested tag. IsUseableLocation rejects a location held by a different mission
 * when exclusivity is asked for, and also one that lacks a valid slot or a free site when a
 * structure or drillship is needed. Random pickers gather candidates into static scratch lists
 * used inside Temporary() scopes, so these lists are shared state between calls. Closest pickers
 * keep the best candidate in a ClosestHelper.
 */
using System;
using UnityEngine;

public static class CogMissionAreaExtensions
{
    /// <summary>
    /// Bundles the flags into a CanBeUsed predicate, so that TryGetRandomItem picks only among
    /// locations that pass IsUseableLocation.
    /// </summary>
    public static bool TryFindRandomMissionLocation(this ReadOnlySpan<CogMissionLocation> locations, CogMission mission, bool HasDrillship, bool hasStructure, bool exclusiveLocation, TargetTags structureTags, out CogMissionLocation location)
    {
        var filter = new CanBeUsed
        {
            StructureTags = structureTags,
            MissionHasStructure = hasStructure,
            MissionHasDrillship = HasDrillship,
            ExclusiveLocationNeeded = exclusiveLocation,
            Mission = mission
        };
        return locations.TryGetRandomItem(filter, out location);
    }

    /// <summary>
    /// Predicate form of IsUseableLocation, with the call's arguments stored as fields.
    /// </summary>
    public struct CanBeUsed : IPredicate<CogMissionLocation>
    {
        public CogMission Mission;
        public bool MissionHasDrillship;
        public bool MissionHasStructure;
        public bool ExclusiveLocationNeeded;
        public TargetTags StructureTags;

        public bool Test(CogMissionLocation location)
        {
            return location.IsUseableLocation(Mission, MissionHasDrillship, MissionHasStructure, ExclusiveLocationNeeded, StructureTags);
        }
    }

    /// <summary>
    /// One candidate pairing of a structure prefab with an empty slot and the mission location that
    /// owns that slot.
    /// </summary>
    public struct StructurePlacement
    {
        public CogMissionLocation MissionLocation;
        public Structure Structure;
        public StructureLocation StructureLocation;
    }

    private static ArrayList<StructurePlacement> m_tmpPossiblePlacements = new ArrayList<StructurePlacement>(32);

    /// <summary>
    /// Collects every (location, empty slot, prefab) triple in which the location is usable and the
    /// slot's tags include all of the prefab's tags, then picks one triple at random. A location
    /// with more empty slots or more matching prefabs therefore has more chances of being chosen.
    /// The usability check uses structureTags, while the per-slot match uses each prefab's own
    /// tags.
    /// </summary>
    public static bool TryFindRandomStructureLocation(this ReadOnlySpan<CogMissionLocation> locations, CogMission mission, bool hasDrillship, bool hasPrefab, bool exclusiveLocation, TargetTags structureTags, ArrayReader<Structure> structurePrefabs, out StructurePlacement placement)
    {
        using (m_tmpPossiblePlacements.Temporary())
        {
            foreach (CogMissionLocation l in locations)
                if (l.IsUseableLocation(mission, hasDrillship, hasPrefab, exclusiveLocation, structureTags))
                    foreach (StructureLocation sl in l.Locations)
                        if (sl.Structure == null)
                            foreach (Structure s in structurePrefabs)
                            {
                                // The slot must carry every tag of the prefab. With slot tags A|B,
                                // a prefab tagged A passes because (A|B)&A == A, while a prefab
                                // tagged A|C fails.
                                if ((sl.Tags & s.Tags) == s.Tags)
                                    m_tmpPossiblePlacements.Add(new StructurePlacement() { MissionLocation = l, StructureLocation = sl, Structure = s });
                            }
            if (m_tmpPossiblePlacements.Count > 0)
            {
                placement = m_tmpPossiblePlacements.AsReadOnlySpan().RandomItem();
                return true;
            }
            placement = default;
            return false;
        }
    }

    private static ArrayList<(LandingSite, CogMissionLocation)> m_tmpPossibleMissionSites = new ArrayList<(LandingSite, CogMissionLocation)>(32);

    /// <summary>
    /// Picks at random among all sites that have no Train, across every location, and also returns
    /// the location that owns the chosen site; neither the mission nor exclusivity is checked.
    /// </summary>
    public static bool TryFindRandomLandingSite(this ReadOnlySpan<CogMissionLocation> locations, out CogMissionLocation location, out LandingSite landingSite)
    {
        landingSite = null;
        location = null;
        using (m_tmpPossibleMissionSites.Temporary())
        {
            foreach (CogMissionLocation l in locations)
                foreach (LandingSite ld in l.Sites)
                    if (ld.Train == null)
                        m_tmpPossibleMissionSites.Add((ld, l));
            if (m_tmpPossibleMissionSites.Count > 0)
            {
                var pair = m_tmpPossibleMissionSites.AsReadOnlySpan().RandomItem();
                landingSite = pair.Item1;
                location = pair.Item2;
                return true;
            }
        }
        // Also reached when no free site exists, in which case both outputs are still null from
        // the start of the method.
        return false;
    }

    private static ArrayList<LandingSite> m_tmpPossibleSites = new ArrayList<LandingSite>(32);

    /// <summary>
    /// Same search as the overload above, but without reporting the owning location.
    /// </summary>
    public static bool TryFindRandomLandingSite(this ReadOnlySpan<CogMissionLocation> locations, out LandingSite landingSite)
    {
        landingSite = null;
        using (m_tmpPossibleSites.Temporary())
        {
            foreach (CogMissionLocation l in locations)
                foreach (LandingSite ld in l.Sites)
                    if (ld.Train == null)
                        m_tmpPossibleSites.Add(ld);
            if (m_tmpPossibleSites.Count > 0)
            {
                landingSite = m_tmpPossibleSites.AsReadOnlySpan().RandomItem();
                return true;
            }
        }
        return false;
    }

    private static ArrayList<StructureLocation> m_tmpPossibleStructureLocations = new ArrayList<StructureLocation>(32);

    /// <summary>
    /// Picks at random among the empty slots whose tags contain all of the given tags, across all
    /// locations, without checking which mission holds each location.
    /// </summary>
    public static bool TryFindRandomStructureLocation(this ReadOnlySpan<CogMissionLocation> locations, TargetTags tags, out StructureLocation structureLocation)
    {
        structureLocation = null;
        using (m_tmpPossibleStructureLocations.Temporary())
        {
            foreach (CogMissionLocation l in locations)
                foreach (StructureLocation sl in l.Locations)
                    if (sl.Structure == null && IsValidLocation(sl, tags))
                        m_tmpPossibleStructureLocations.Add(sl);
            if (m_tmpPossibleStructureLocations.Count > 0)
            {
                structureLocation = m_tmpPossibleStructureLocations.AsReadOnlySpan().RandomItem();
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Predicate form of IsValidLocation, for use with TryGetRandomItem.
    /// </summary>
    public struct HasTags : IPredicate<StructureLocation>
    {
        public TargetTags StructureTags;

        public bool Test(StructureLocation location)
        {
            return location.IsValidLocation(StructureTags);
        }
    }

    /// <summary>
    /// Random empty, tag-matching slot within a single location.
    /// </summary>
    public static bool TryFindRandomStructureLocation(this CogMissionLocation location, TargetTags structureTags, out StructureLocation structureLocation)
    {
        HasTags tags = new HasTags() { StructureTags = structureTags };
        return location.Locations.AsSpan().TryGetRandomItem(tags, out structureLocation);
    }

    // finds structure location of closest mission location with availability
    public static bool TryFindClosestStructureLocation(this ReadOnlySpan<CogMissionLocation> locations, CogMission mission, bool hasDrillship, bool exclusiveLocation, TargetTags structureTags, out StructureLocation structureLocation, out CogMissionLocation missionLocation)
    {
        missionLocation = null;
        structureLocation = null;

        // Distances are measured from the player's drillship; if there is no drillship, the search
        // is skipped and the method returns false.
        Train drillshipTransform = GlobalGameState.GetState().PlayerDrillship;
        if (drillshipTransform != null)
        {
            // Uses the transform of the drillship's current Location when it has one, and
            // otherwise the drillship's own transform.
            Vector3 drillshipPosition = drillshipTransform.Location != null ? drillshipTransform.Location.transform.position : drillshipTransform.transform.position;
            ClosestHelper<StructureLocation> helper = new ClosestHelper<StructureLocation>(drillshipPosition);
            // hasStructure is passed as true, so only locations with at least one valid slot are
            // considered.
            foreach (CogMissionLocation l in locations)
                if (l.IsUseableLocation(mission, hasDrillship, true, exclusiveLocation, structureTags))
                    foreach (StructureLocation sl in l.Locations)
                    {
                        // Both outputs are updated together when Include accepts sl as the new
                        // nearest slot, so the recorded location is always the owner of the
                        // recorded slot.
                        if (sl.IsValidLocation(structureTags) && helper.Include(sl))
                        {
                            missionLocation = l;
                            structureLocation = sl;
                        }
                    }
        }

        return structureLocation != null && missionLocation != null;
    }

    // finds structure location of closest mission location with availability
    public static bool TryFindClosestStructureLocation(this ReadOnlySpan<CogMissionLocation> locations, Vector3 closestTo, TargetTags structureTags, out StructureLocation structureLocation)
    {
        // Unlike the overload above, this does no usability or mission check: every empty,
        // tag-matching slot in any location competes on distance to closestTo.
        var helper = new ClosestHelper<StructureLocation>(closestTo);
        foreach (CogMissionLocation l in locations)
            foreach (StructureLocation sl in l.Locations)
            {
                if (IsValidLocation(sl, structureTags))
                    helper.Include(sl);
            }
        structureLocation = helper.Result;
        return structureLocation != null;
    }

    /// <summary>
    /// Nearest site that has no Train and that LandingSiteOccupancy does not report as occupied
    /// within maxOccupationTime.
    /// </summary>
    public static bool TryFindClosestUnoccupiedLandingSite(this ReadOnlySpan<CogMissionLocation> locations, Vector3 closestTo, float maxOccupationTime, out LandingSite drillshipSite)
    {
        var helper = new ClosestHelper<LandingSite>(closestTo);
        foreach (CogMissionLocation l in locations)
            foreach (LandingSite ld in l.Sites)
                if (ld.Train == null && !LandingSiteOccupancy.IsSiteOccupied(ld, maxOccupationTime))
                    helper.Include(ld);
        drillshipSite = helper.Result;
        return drillshipSite != null;
    }

    /// <summary>
    /// True when landingSite belongs to the Sites of any location; false for an empty span.
    /// </summary>
    public static bool IsWithingMissionLocations(this ReadOnlySpan<CogMissionLocation> locations, LandingSite landingSite)
    {
        foreach (CogMissionLocation l in locations)
            if (l.Sites.Contains(landingSite))
                return true;
        return false;
    }

    /// <summary>
    /// Chooses the location whose best candidate is nearest to closestTo. When isDrillshipMain is
    /// set, the candidates are free landing sites; otherwise they are valid structure slots. The
    /// other requested part is then taken from that same location only.
    /// </summary>
    public static bool TryFindClosestMissionLocation(this ReadOnlySpan<CogMissionLocation> locations, Vector3 closestTo, CogMission mission, bool hasDrillship, bool hasStructure, bool exclusiveLocation, bool isDrillshipMain, TargetTags structureTags, out StructureLocation structureLocation, out CogMissionLocation missionLocation, out LandingSite drillshipSite)
    {
        missionLocation = null;
        structureLocation = null;
        drillshipSite = null;

        var structureHelper = new ClosestHelper<StructureLocation>(closestTo);
        var missionHelper = new ClosestHelper<LandingSite>(closestTo);
        foreach (CogMissionLocation l in locations)
            if (l.IsUseableLocation(mission, hasDrillship, hasStructure, exclusiveLocation, structureTags))
            {
                // Only one kind of candidate is ranked per call, so the winning location is
                // decided either by structure slots or by landing sites, never by both.
                if (!isDrillshipMain)
                {
                    foreach (StructureLocation sl in l.Locations)
                    {
                        if (sl.IsValidLocation(structureTags) && structureHelper.Include(sl))
                        {
                            missionLocation = l;
                            structureLocation = sl;
                        }
                    }
                }
                else
                {
                    foreach (LandingSite ld in l.Sites)
                        if (ld.Train == null && missionHelper.Include(ld))
                        {
                            missionLocation = l;
                            drillshipSite = ld;
                        }
                }
            }

        if (missionLocation != null)
        {
            // The loop filled exactly one output, chosen by isDrillshipMain, so this step fills
            // the other. For example, with isDrillshipMain false the slot is already set, and when
            // hasDrillship is true the nearest free site of the same location is looked up.
            // IsUseableLocation has already ensured that the location holds such a site or slot.
            if (structureLocation == null & hasStructure)
                TryFindClosestStructureLocation(missionLocation, closestTo, structureTags, out structureLocation);
            else if (drillshipSite == null & hasDrillship)
                TryFindClosestLandingSite(missionLocation, closestTo, out drillshipSite);
        }

        // Succeeds only when every requested part was found; a part that was not requested may
        // stay null.
        return (!hasDrillship || drillshipSite != null) && (!hasStructure || structureLocation != null) && missionLocation != null;
    }

    /// <summary>
    /// Random site with no Train that is not occupied within maxOccupancyTime.
    /// </summary>
    public static bool TryFindRandomUnoccupiedLandingSite(this CogMissionLocation location, float maxOccupancyTime, out LandingSite site)
    {
        return location.Sites.AsSpan().TryGetRandomItem(loc => loc.Train == null && !LandingSiteOccupancy.IsSiteOccupied(loc, maxOccupancyTime), out site);
    }

    /// <summary>
    /// Nearest site with no Train within one location; the result is null when every site has a
    /// Train.
    /// </summary>
    public static bool TryFindClosestLandingSite(this CogMissionLocation location, Vector3 worldPosition, out LandingSite site)
    {
        var helper = new ClosestHelper<LandingSite>(worldPosition);
        foreach (LandingSite s in location.Sites)
        {
            if (s.Train == null)
                helper.Include(s);
        }
        site = helper.Result;
        return site != null;
    }

    /// <summary>
    /// Nearest empty, tag-matching slot within one location; the output changes only when Include
    /// accepts a slot.
    /// </summary>
    public static bool TryFindClosestStructureLocation(this CogMissionLocation location, Vector3 worldPosition, TargetTags structureTags, out StructureLocation structureLocation)
    {
        structureLocation = null;
        var helper = new ClosestHelper<StructureLocation>(worldPosition);
        foreach (StructureLocation s in location.Locations)
        {
            if (IsValidLocation(s, structureTags) && helper.Include(s))
                structureLocation = s;
        }
        return structureLocation != null;
    }

    /// <summary>
    /// The slot must be empty and must carry every requested tag. Slot tags A|B satisfy a request
    /// for A, but not a request for A|C.
    /// </summary>
    public static bool IsValidLocation(this StructureLocation location, TargetTags structureTags)
    {
        return (location.Tags & structureTags) == structureTags && location.Structure == null;
    }

    /// <summary>
    /// A location held by no mission, or by the same mission, passes the exclusivity test. A
    /// structure requirement needs at least one valid slot, and a drillship requirement needs at
    /// least one site without a Train; each loop stops at the first match.
    /// </summary>
    public static bool IsUseableLocation(this CogMissionLocation location, CogMission mission, bool hasDrillship, bool hasStructure, bool exclusiveLocation, TargetTags structureTags)
    {
        if (exclusiveLocation && location.ActiveMission != null && location.ActiveMission != mission)
            return false;
        if (hasStructure)
        {
            bool haveValid = false;
            foreach (StructureLocation l in location.Locations)
                if (IsValidLocation(l, structureTags))
                {
                    haveValid = true;
                    break;
                }
            if (!haveValid)
                return false;
        }
        if (hasDrillship)
        {
            bool haveValid = false;
            foreach (LandingSite s in location.Sites)
                if (s.Train == null)
                {
                    haveValid = true;
                    break;
                }
            if (!haveValid)
                return false;
        }
        return true;
    }
}
