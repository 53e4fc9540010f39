using UnityEngine;

/// <summary>Object of the scene saved with the game under its scene object id (see <see cref="SceneSaver.SaveSceneObjects{T}"/>).</summary>
[DisallowMultipleComponent, RequireComponent(typeof(SceneObjectIdentifier))]
public class PersistentSceneObject : MonoBehaviour, IPersistentRoot { }
