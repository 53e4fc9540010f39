/*
 * Data component holding a CogDrillshipBrain state and the game time of a departure command.
 */
using UnityEngine;

public class DataCogDrillshipBrain : DataComponent
{
    public CogDrillshipBrain.State State;
    public GameTime DepartureCommandTime;
}
