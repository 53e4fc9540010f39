/*
 * Holds no fields or logic; the component's presence on a GameObject is all it contributes.
 */
using UnityEngine;

public class RespawnPoint : MonoBehaviour
{
}
