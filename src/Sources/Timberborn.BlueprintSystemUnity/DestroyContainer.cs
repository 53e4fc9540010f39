using UnityEngine;

public class DestroyContainer : MonoBehaviour
{
    public GameObject[] Objects = EmptyArray<GameObject>.Value;

    private void Update()
    {
        GameObject[] objects = Objects;
        foreach (GameObject gameObject in objects)
        {
            if (gameObject != null && gameObject.activeInHierarchy)
            {
                return;
            }
        }
        Object.Destroy(base.gameObject);
    }
}
