/// <summary>
/// Mission data component holding the mission's remaining time as one float.
/// </summary>
public class DataMissionTime : DataComponent
{
	public float RemainingMissionTime;
}
