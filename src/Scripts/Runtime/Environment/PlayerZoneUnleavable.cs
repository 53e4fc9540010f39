/*
 * Empty marker that must sit beside a Zone; only its presence matters.
 */
using UnityEngine;

[RequireComponent(typeof(Zone))]
public class PlayerZoneUnleavable : MonoBehaviour
{
}
