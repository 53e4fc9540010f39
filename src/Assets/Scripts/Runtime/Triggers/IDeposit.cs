/// <summary>Something ore is mined from: the ore item it gives, the yield left in it and how fast it gives it up.</summary>
public interface IDeposit
{
    ItemDefinition Ore { get; }
    int Yield { get; set; }
    float MiningSpeed { get; }
}
