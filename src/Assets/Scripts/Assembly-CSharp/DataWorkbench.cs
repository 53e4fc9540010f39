/*
 * Producer data for a workbench: loaded input recipe, input amount and stored item amount.
 */
using Newtonsoft.Json;
using UnityEngine;

public class DataWorkbench : DataProducer
{
	public Recipe LoadedInputs;
    public int LoadedInputAmount;
    public int StoredItemAmount;
}
