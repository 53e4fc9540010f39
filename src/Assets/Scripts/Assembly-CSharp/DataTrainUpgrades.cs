/*
 * Train upgrade data: one item definition per core part, a segment count and extra upgrade items.
 */
using UnityEngine;

public class DataTrainUpgrades : DataComponent
{
    public TrainCoreItemDefinition Core;
    public TrainEngineItemDefinition Engine;
    public TrainDrillItemDefinition Drill;
    public TrainHullItemDefinition Hull;
    public TrainTracksItemDefinition Tracks;

    public int SegmentCount;

    public ItemDefinition[] Upgrades;
}
