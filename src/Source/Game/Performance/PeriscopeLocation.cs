/*
 * Marks a periscope location and stores its island level in a public serialized field.
 */
using UnityEngine;

public class PeriscopeLocation : MonoBehaviour
{
    public int IslandLevel;
}
