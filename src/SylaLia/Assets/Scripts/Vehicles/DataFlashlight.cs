/// <summary>
/// Saved component data with one IsOn flag, false by default.
/// </summary>
public class DataFlashlight : DataComponent
{
    public bool IsOn = false;
}
