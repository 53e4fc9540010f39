/// <summary>
/// Data component carrying an integer animation state for network use.
/// </summary>
public class DataNetworkUseAnimation : DataComponent
{
    public int AnimationState;
}
