/// <summary>
/// Producer data for a factory module, adding weight and the loaded input slots with their recipe.
/// </summary>
public class DataFactoryModule : DataProducer
{
    public float Weight;

    public Recipe LoadedInputsRecipe;

    public DataInventorySlot[] LoadedInputs;
}
