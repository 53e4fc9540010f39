/*
 * Train runtime data: energy, backup energy and an auto-deploy flag that defaults to true.
 */
using UnityEngine;

public class DataTrainRuntime : DataComponent
{
    public float Energy;

    public float BackupEnergy;

    public bool AutoDeployModules = true;
}
