/// <summary>
/// Factory hub data instance.
/// </summary>
public class DataFactoryHub : DataComponent
{
    /// <summary>
    /// Current mode of operation of the hub.
    /// </summary>
    public FactoryHubMode Mode;

    /// <summary>
    /// Target recipes the hub is configured to produce.
    /// </summary>
    public RecipeAmount[] Recipes = EmptyArray<RecipeAmount>.Value;
}
