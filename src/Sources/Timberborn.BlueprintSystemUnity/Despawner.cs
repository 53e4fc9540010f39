/*
 * On enable, and only while a network server is active, destroys the assigned DespawnObject when
 * one is set.
 */
using UnityEngine;
using UnityEngine.Networking;

public class Despawner : MonoBehaviour
{
    [Tooltip("Object to despawn")]
    public GameObject DespawnObject;

    private void OnEnable()
    {
        if (NetworkServer.active && DespawnObject != null)
        {
            Object.Destroy(DespawnObject);
        }
    }
}
