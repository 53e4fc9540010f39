/*
 * Data component storing the reference to a controller's saved turret.
 */
using UnityEngine;

public class DataTurretController : DataComponent
{
    public ObjectReference SavedTurret;
}
