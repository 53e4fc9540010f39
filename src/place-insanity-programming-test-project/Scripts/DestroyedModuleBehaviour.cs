/*
 * Base for parts of a destroyed module that set themselves up from the module it replaced, when
 * the owning DestroyedModule spawns.
 */
using UnityEngine;
using UnityEngine.Networking;

public abstract class DestroyedModuleBehaviour : NetworkBehaviour
{
	public abstract void OnSpawn(GameObject originalModule);
}
