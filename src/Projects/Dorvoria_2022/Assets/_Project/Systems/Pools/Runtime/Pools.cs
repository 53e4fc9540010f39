/*
 * Declares the non-generic pool base type that PoolContainer stores its pools as.
 */
using UnityEngine;

public abstract class Pool : MonoBehaviour
{
}
