/// <summary>
/// Data component holding a location object reference and a leaving flag.
/// </summary>
public class DataStructure : DataComponent
{
	public ObjectReference Location;
	public bool Leaving;
}
