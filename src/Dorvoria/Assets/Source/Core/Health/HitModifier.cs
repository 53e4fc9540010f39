/*
 * Base for components that change hit data in place through OnHit.
 */
using UnityEngine;

public abstract class HitModifier : MonoBehaviour
{
    public abstract void OnHit(ref HitData hit);
}
