/// <summary>
/// Keeps the TrainWagons found above the interior zone the object entered, and drops it again on
/// leaving.
/// </summary>
public class BoardedDrillship : InteriorBehaviour
{
    private TrainWagons m_train;

    public TrainWagons TrainWagons => m_train;

    protected override void OnEnter(InteriorZone interiorZone)
    {
        m_train = interiorZone.GetComponentInParent<TrainWagons>();
    }

    protected override void OnLeave(InteriorZone interiorZone)
    {
        m_train = null;
    }
}
