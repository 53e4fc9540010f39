/*
 * Hit target that deactivates and then destroys its own GameObject on request.
 */
using UnityEngine;
using UnityEngine.Networking;

public class HitTarget : MonoBehaviour, IHitTarget
{
    public void DestroyObject()
    {
        // Deactivating first stops the object acting for the rest of the frame, since Destroy only
        // takes effect after the update loop.
        gameObject.SetActive(false);
        Destroy(gameObject);
    }
}
