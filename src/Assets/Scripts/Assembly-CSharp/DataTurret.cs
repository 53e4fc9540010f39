/*
 * Turret data: aggro enemy reference and aggro time, starting at GameTime.MinValue.
 */
using UnityEngine;

public class DataTurret : DataComponent
{
    public ObjectReference AggroEnemy;

    public GameTime AggroTime = GameTime.MinValue;
}
