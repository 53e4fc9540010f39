/*
 * Holds a reference to a container GameObject for other code to read.
 */
using UnityEngine;

public class UiTemplate : MonoBehaviour
{
    [NotNull]
    public GameObject Container;

}
