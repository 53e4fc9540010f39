/*
 * Holds the object references and two integer counters for a CogMission's data.
 */
using UnityEngine;

public class DataCogMission : CogMission.Data
{
	public ObjectReference Location;
	public ObjectReference Structure;
	public ObjectReference Drillship;
	public ObjectReference[] SpawnedUnits;

	public int LastDrillship;
	public int LastStructure;
}
