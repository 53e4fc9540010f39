/*
 * Data component storing the game time a tank self-destruct started.
 */
using UnityEngine;

public class DataTankSelfDestruct : DataComponent
{
    public GameTime StartTime;
}
