/*
 * Mining point whose AttachedObject is set at runtime and never serialized.
 */
using UnityEngine;

public class MiningPoint : MonoBehaviour
{
    [System.NonSerialized]
    public GameObject AttachedObject;
}
