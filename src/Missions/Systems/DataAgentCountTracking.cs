using System.Collections.Generic;

/// <summary>
/// Agents stored by spawn type
/// </summary>
public class DataAgentCountTracking : DataComponent
{
	public Dictionary<SpawnType, ObjectReference[]> Agents = new Dictionary<SpawnType, ObjectReference[]>();
}
