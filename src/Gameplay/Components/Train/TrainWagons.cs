/*
 * Keeps a train's wagons, which are child objects with a Wagon component, in an ordered list, lays
 * them out along the train's path, and links the corridors between neighbouring wagons.
 * RefreshWagons rebuilds the list from the children in sibling order, sums the train length and
 * the longest pack and deploy durations, then places the wagons. It runs on enable, whenever the
 * children change, and after wagons are added or removed. SpawnWagon inserts new middle wagons in
 * front of the last one, so the first and last prefabs stay at the two ends. Save and Load keep
 * one record per wagon, in list order.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using System;

[ExecuteInEditMode]
public class TrainWagons : Drillship, IPersistentBehaviour<DataTrainWagons>, IPersistentHierarchy
{
    [SerializeField, NotNull]
    private Train m_train = null;

    [SerializeField, NotNull]
    private TrainCrew m_crew = null;

    [SerializeField, NotNull]
    private TrainCore m_core = null;

    [SerializeField, NotNull, Tooltip("Definition which specifies wagon prefabs and their parameters.")]
    private TrainWagonSetup m_definition = null;

    /// <summary>
    /// Rebuilt by RefreshWagons in child sibling order. The first entry is placed at the train's
    /// position and each later entry further back along the path.
    /// </summary>
    private List<WagonData> m_wagons = new List<WagonData>(8);

    /// <summary>
    /// Largest pack duration over all wagons, recomputed in RefreshWagons; zero when there are no
    /// wagons.
    /// </summary>
    private float m_packDuration;
    private float m_deployDuration;

    public static OrderedHashSet<TrainWagons>.Reader Instances { get { return TrackingHandler<TrainWagons>.Instances; } }

    public TrainWagonSetup Definition { get { return m_definition; } }

    /// <summary>
    /// The literal values are used only when no definition is assigned.
    /// </summary>
    public float TrackHeight { get { return m_definition != null ? m_definition.TrackHeight : 3.7f; } }
    public float WagonDistance { get { return m_definition != null ? m_definition.WagonDistance : 4.0f; } }
    public float CorridorPositionBezierStrength { get { return m_definition != null ? m_definition.CorridorPositionBezierStrength : 0.45f; } }
    public float CorridorRotationBezierStrength { get { return m_definition != null ? m_definition.CorridorRotationBezierStrength : 0.45f; } }

    public override bool Indestructible
    {
        get
        {
            // A train with no wagons never counts as indestructible; otherwise it does only while
            // none of its grids is active and enabled.
            if (m_wagons.Count == 0)
                return false;

            foreach (var grid in Grids)
            {
                if (grid.isActiveAndEnabled)
                    return false;
            }

            return true;
        }
    }

    public override int GridCount
    {
        get
        {
            // One grid per wagon, so indices here match GetGrid and the wagon list.
            return m_wagons.Count;
        }
    }

    [Display]
    public override bool IsSafe
    {
        get
        {
            // Safe with no train, while travelling, or while underground once finished or once the
            // position passes length plus safety distance; e.g. length 30 and safety distance 5
            // are safe beyond 35.
            return m_train == null || m_train.State == TrainState.Travel || (m_train.State == TrainState.Underground && (
                m_train.HasFinished || m_train.Position > m_train.Length + m_definition.SafetyDistance));
        }
    }

    [Display]
    public float PackProgress
    {
        get
        {
            return this.GetEffectProgress(false);
        }
    }

    [Display]
    public float DeployProgress
    {
        get
        {
            return this.GetEffectProgress(true);
        }
    }

    [Display]
    public float PackDuration { get { return m_packDuration; } }
    [Display]
    public float DeployDuration { get { return m_deployDuration; } }

    public Train Train { get { return m_train; } }
    public TrainCrew Crew { get { return m_crew; } }
    public TrainCore Core { get { return m_core; } }

    public ListReader<WagonData> Wagons { get { return m_wagons; } }
    public int WagonCount { get { return m_wagons.Count; } }
    public WagonData this[int index] { get { return m_wagons[index]; } }

    private void OnValidate()
    {
        // Runs only in edit mode outside prefab and preview scenes. The delayed callback checks
        // this again because the component may have been destroyed before it runs.
        if (!Application.isPlaying && !gameObject.IsPrefabOrPreviewScene() && m_train != null)
        {
            EditorUtils.DelayCall(() =>
            {
                if (this != null)
                {
                    if (m_train != null)
                    {
                        RefreshWagons();
                    }
                }
            });
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        TrackingHandler<TrainWagons>.AddInstance(this);

        // Keeps wagons following the train as it moves; OnDisable removes this handler.
        m_train.PositionChanged += RefreshPosition;

        if (!gameObject.IsPrefabOrPreviewScene())
        {
            RefreshWagons();
        }
    }

    protected override void OnDisable()
    {
        m_train.PositionChanged -= RefreshPosition;

        TrackingHandler<TrainWagons>.RemoveInstance(this);

        base.OnDisable();
    }

    private void Start()
    {
        if (NetworkServer.active)
        {
            NetworkServer.Spawn(this.gameObject);
        }
    }

    private void OnTransformChildrenChanged()
    {
        // Any child being added, removed or reordered rebuilds the list, but only while enabled.
        if (this.isActiveAndEnabled)
        {
            RefreshWagons();
        }
    }

    private void OnDrawGizmos()
    {
        var localOffset = Vector3.up * TrackHeight;

        Gizmos.color = Color.magenta;
        // Drawing in local space means the path lines, raised by the track height, follow this
        // object's transform.
        Gizmos.matrix = transform.localToWorldMatrix;
        if (m_train != null)
        {
            foreach (var line in m_train.Path.Curve.Tessellate(1).Segments)
            {
                Gizmos.DrawLine(line.Start + localOffset, line.End + localOffset);
            }
        }
    }

    public override GridContainer GetGrid(int index)
    {
        return m_wagons[index].Wagon.Grid;
    }

    public WagonData AddWagon()
    {
        var ret = AddWagonInternal();
        
        // After a wagon is added, the train resumes its current state and any cinematic camera on
        // this object is switched off.
        this.Train.ContinueCurrentState();

        TrainCinematicCamera trainCam;
        if (gameObject.TryGetComponentSafe(out trainCam))
        {
            trainCam.DeactivateCamera();
        }

        return ret;
    }

    internal WagonData AddWagonInternal()
    {
        // SpawnWagon returns the index the new wagon will have once RefreshWagons has rebuilt the
        // list from the children.
        int wagonIndex = SpawnWagon();

        RefreshWagons();

        return m_wagons[wagonIndex];
    }

    [Button(ButtonSpacing.Before, "Add Wagon")]
    private void Editor_AddWagon()
    {
        AddWagon();
    }

    [Button(ButtonSpacing.After, "Remove Wagon")]
    private void Editor_RemoveWagon()
    {
        UnspawnWagon();
        RefreshWagons();
    }

    [Button(ButtonSpacing.Before, "Refresh Wagons")]
    private void RefreshWagons()
    {
        // Totals are reset because the whole list is rebuilt from the children each time.
        float totalLength = 0.0f;
        m_packDuration = 0;
        m_deployDuration = 0;

        m_wagons.Clear();
        foreach (var trailerTransform in gameObject.GetChildren())
        {
            Wagon wagon;
            if (trailerTransform.gameObject.TryGetComponentSafe(out wagon))
            {
                var wagonData = new WagonData
                {
                    Wagon = wagon,
                    Identity = wagon.Identity,
                    WheelLocalTransform = wagon.FrontTracksLocalTransform,
                    WheelBase = wagon.Wheelbase,
                    FrontOverhang = wagon.FrontOverhang,
                    RearOverhang = wagon.RearOverhang
                };

                m_wagons.Add(wagonData);
                // The first wagon adds its wheelbase and both overhangs; each later wagon also
                // adds the gap. Two wagons with wheelbase 10, overhangs 1 and 1, and gap 4 give 12
                // + (4 + 12) = 28.
                totalLength += (m_wagons.Count > 1 ? WagonDistance : 0.0f) + wagonData.WheelBase + wagonData.FrontOverhang + wagonData.RearOverhang;
                m_packDuration = Mathf.Max(m_packDuration, wagonData.Effects.PackDuration);
                m_deployDuration = Mathf.Max(m_deployDuration, wagonData.Effects.DeployDuration);
            }
        }

        // The train length is set before placement, and listeners are notified afterwards.
        m_train.SetLength(totalLength);

        this.RefreshPosition();

        m_train.RaisePositionChanged();
    }

    [Button]
    protected void Editor_Pack()
    {
        foreach (var wagonData in m_wagons)
        {
            // Puts the wagon's effects in the packed state and closes every packable module in its
            // grid; Editor_Deploy mirrors this with deployed and open.
            wagonData.Effects.Editor_SetPacked();

            // Packable modules
            foreach (var module in wagonData.Wagon.Grid.Modules)
            {
                PackableModule packable;
                if (module.TryGetComponent(out packable))
                {
                    packable.Editor_SetClosed();
                }
            }
        }
    }

    [Button]
    protected void Editor_Deploy()
    {
        foreach (var wagonData in m_wagons)
        {
            wagonData.Effects.Editor_SetDeployed();

            // Packable modules
            foreach (var module in wagonData.Wagon.Grid.Modules)
            {
                PackableModule packable;
                if (module.TryGetComponent(out packable))
                {
                    packable.Editor_SetOpen();
                }
            }
        }
    }

    public void RefreshPosition()
    {
        // Placement comes first, because corridors are fitted to the front couplers of wagons that
        // have already been moved.
        PlaceWagons();

        UpdateCorridors();
    }

    private void PlaceWagons()
    {
        var localOffset = Vector3.up * TrackHeight;
        float posOnRoute = m_train.Position;

        foreach (var wagon in m_wagons)
        {
            // Walks backwards along the route. From position 100 with front overhang 1, the
            // wheelbase span starts at 99 and covers 10 backwards. The position PlaceLine returns
            // then loses the rear overhang and the gap before the next wagon.
            posOnRoute -= wagon.FrontOverhang;

            posOnRoute = m_train.Path.PlaceLine(posOnRoute, -wagon.WheelBase, transform, out Vector3 frontPoint, out Vector3 backPoint);

            posOnRoute -= wagon.RearOverhang;
            posOnRoute -= WagonDistance;

            // Builds a frame from the two wheel points raised to track height. It is combined with
            // the wheel's local transform, also raised, to give the transform assigned to the
            // wagon root.
            var curveTransform = QTransform.FromPoints(frontPoint + localOffset, backPoint + localOffset, Vector3.up);
            var relativeTransform = wagon.WheelLocalTransform;
            relativeTransform.Position += localOffset;

            QTransform.CalculateParentTransform(curveTransform, relativeTransform).AssignTo(wagon.Wagon.transform);
        }
    }

    private void UpdateCorridors()
    {
        // Each wagon's rear corridor is joined to the next wagon's front coupler, or set
        // disconnected if that wagon has none. The last wagon's rear corridor is always
        // disconnected.
        int wagonIndex = 0;
        WagonCorridor prevCorridor = null;

        foreach (var wagon in m_wagons)
        {
            if (prevCorridor != null)
            {
                if (wagon.FrontCoupler != null)
                {
                    prevCorridor.UpdateCorridor(wagon.FrontCoupler.transform, CorridorPositionBezierStrength, CorridorRotationBezierStrength);
                }
                else
                {
                    prevCorridor.UpdateCorridorDisconnected();
                }
            }

            prevCorridor = wagon.RearCorridor;

            wagon.Wagon.SwitchParts(wagonIndex, m_wagons.Count);

            wagonIndex++;
        }

        if (prevCorridor != null)
        {
            prevCorridor.UpdateCorridorDisconnected();
        }
    }

    private int SpawnWagon()
    {
        int wagonCount = m_wagons.Count;
        
        int wagonIndex = wagonCount;
        // With 0 wagons the first prefab is used, with 1 the last prefab, and otherwise the middle
        // prefab.
        var prefab = wagonCount switch
        {
            0 => this.Definition.FirstWagonPrefab,
            1 => this.Definition.LastWagonPrefab,
            _ => this.Definition.MiddleWagonPrefab
        };

        var wagon = EditorUtils.Instantiate(prefab, transform);
        // From the third wagon on, the new one takes the last wagon's sibling index, moving it in
        // front of the last. With first, middle and last present, it becomes index 2.
        if (wagonCount >= 2)
        {
            wagonIndex = wagonCount - 1;
            wagon.transform.SetSiblingIndex(m_wagons[wagonCount - 1].Wagon.transform.GetSiblingIndex());
        }

        // The state flag is true only while the train is in the Deploy state.
        wagon.Effects.SetState(this.Train.State == TrainState.Deploy, float.MaxValue);

        if (NetworkServer.active)
        {
            // On the server the wagon is network-spawned and marked for manual spawning with no
            // spawner.
            NetworkServer.Spawn(wagon.Identity);

            wagon.Identity.spawner = null;
            wagon.Identity.manualSpawning = true;
        }

        return wagonIndex;
    }

    private void UnspawnWagon()
    {
        // Always remove the one behind the last
        int wagonIndex = m_wagons.Count > 2 ? m_wagons.Count - 2 : m_wagons.Count - 1;
        // The count picks the index removed: with three or more wagons the second-to-last, so the
        // last prefab stays at the end. With 4 wagons index 2 goes; with 2 or 1, the last entry
        // goes.
        m_wagons[wagonIndex].Wagon.gameObject.DestroyAuto();
        m_wagons.RemoveAt(wagonIndex);
    }

    internal void SetWagons(int wagonCount)
    {
        SetWagonCount(wagonCount);
        RefreshWagons();
    }

    private void SetWagonCount(int targetCount)
    {
        // Counts Wagon children directly rather than the list. Each spawn is followed by a
        // refresh, because SpawnWagon reads the list count and its last entry. Removal edits the
        // list itself.
        int currentCount = 0;
        foreach (var child in transform.GetChildren())
        {
            if (child.TryGetComponentSafe<Wagon>())
                currentCount++;
        }

        for (; currentCount < targetCount; currentCount++)
        {
            SpawnWagon();
            RefreshWagons();
        }

        for (; currentCount > targetCount; currentCount--)
        {
            UnspawnWagon();
        }
    }

    void IPersistentBehaviourBase<DataTrainWagons>.Save(DataTrainWagons data)
    {
        // The existing list is reused when present, otherwise a new one is created.
        if (data.Wagons != null)
        {
            data.Wagons.Clear();
        }
        else
        {
            data.Wagons = new List<DataGameObject>();
        }

        for (int i = 0, count = m_wagons.Count; i < count; i++)
        {
            data.Wagons.Add(m_wagons[i].Wagon.gameObject.Save());
        }
    }

    void IPersistentBehaviour<DataTrainWagons>.Load(DataTrainWagons data)
    {
        SetWagonCount(data.WagonCount);

        // Children that are not Wagons, or not in the current list, are skipped. Records are
        // applied in child order until every record has been used.
        for (int gameObjectIndex = 0, dataIndex = 0; dataIndex < data.WagonCount; gameObjectIndex++)
        {
            if (transform.GetChild(gameObjectIndex).TryGetComponentSafe(out Wagon wagon) && m_wagons.Exists(w => w.Wagon == wagon))
            {
                wagon.gameObject.Load(data.Wagons[dataIndex]);
                dataIndex++;
            }
        }

        // Rebuilds the list, the length and the placement after the wagons are loaded.
        RefreshWagons();
    }

    void IPersistentHierarchy.GetChildren(HashSet<GameObject> results)
    {
        foreach (var child in gameObject.GetChildren())
        {
            // Only children with a Wagon component are reported as part of the persistent
            // hierarchy.
            if (child.TryGetComponent(out Wagon wagon))
            {
                results.Add(child.gameObject);
            }
        }
    }
}
