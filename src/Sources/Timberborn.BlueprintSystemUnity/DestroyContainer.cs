/*
 * Each frame, destroys its own GameObject once none of the listed objects is both alive and active
 * in the hierarchy; an empty list destroys it on the first Update.
 */
using UnityEngine;

public class DestroyContainer : MonoBehaviour
{
    public GameObject[] Objects = EmptyArray<GameObject>.Value;

    private void Update()
    {
        foreach (GameObject gameObject in Objects)
        {
            if (gameObject != null && gameObject.activeInHierarchy)
            {
                return;
            }
        }
        Object.Destroy(base.gameObject);
    }
}
