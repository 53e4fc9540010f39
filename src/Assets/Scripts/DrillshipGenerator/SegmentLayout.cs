/// <summary>Floors and walls of a middle drillship segment placed by the <see cref="DrillshipGenerator"/>.</summary>
public struct SegmentLayout
{
    public PartitionType FloorA, FloorB, FloorC;
    public PartitionType WallUpAB, WallUpBC, WallDownAB, WallDownBC;

    public SegmentLayout(PartitionType floorA, PartitionType floorB, PartitionType floorC,
        PartitionType wallUpAB, PartitionType wallUpBC, PartitionType wallDownAB, PartitionType wallDownBC)
    {
        FloorA = floorA;
        FloorB = floorB;
        FloorC = floorC;
        WallUpAB = wallUpAB;
        WallUpBC = wallUpBC;
        WallDownAB = wallDownAB;
        WallDownBC = wallDownBC;
    }
}
