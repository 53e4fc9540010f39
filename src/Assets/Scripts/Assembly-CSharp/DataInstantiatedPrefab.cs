/// <summary>Saved state of an instance of an exposed prefab; the object id is the prefab's asset id.</summary>
public class DataInstantiatedPrefab : DataGameObject { }
