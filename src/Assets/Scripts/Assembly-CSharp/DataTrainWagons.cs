/*
 * Train wagon data as a list of saved objects; WagonCount reads zero when the list is null.
 */
using System.Collections.Generic;
using UnityEngine;

public class DataTrainWagons : DataComponent
{
    public List<DataGameObject> Wagons = new List<DataGameObject>();
    
    public int WagonCount
    {
        get
        {
            if (Wagons == null)
                return 0;
            return Wagons.Count;
        }
    }
}
