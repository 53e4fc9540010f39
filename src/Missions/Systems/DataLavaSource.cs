/// <summary>
/// Mission data component holding a single flag marking a lava source active.
/// </summary>
public class DataLavaSource : DataComponent
{
	public bool IsActive;
}
