/*
 * Turns a physics collision into a projectile hit, ignoring colliders under the projectile's
 * IgnoreRoot.
 */
using UnityEngine;

/// <summary> Projectile hit logic when the trigger collides with the ground. </summary>
public class ProjectileTriggerImpact : MonoBehaviour
{
	[NotNull, SerializeField] private Projectile m_projectile;

	private void OnCollisionEnter(Collision collision)
    {
	    Contact result = default;
	    // A null IgnoreRoot lets every collision through.
	    if (m_projectile.IgnoreRoot == null || collision.transform == null || !collision.transform.IsChildOf(m_projectile.IgnoreRoot))
	    {
		    result.Barycentric = new Vector3();
		    result.Collider = collision.collider;
		    result.GameObject = collision.collider != null ? collision.collider.gameObject : null;    
		    
		    // Without contact points, the projectile's own position and reversed forward direction
		    // are used instead.
		    if (collision.contactCount > 0)
		    {
			    ContactPoint contact = collision.GetContact(0);
			    result.Normal = contact.normal;
			    result.Position = contact.point;
		    }
		    else
		    {
			    result.Normal = -transform.forward;
			    result.Position = transform.position;
		    }
		    // OnHit ignores collisions after the projectile is dead.
		    m_projectile.OnHit(in result);
	    }
    }
}
