/// <summary>
/// Marks the root component of something weapons can hit (health, crates, scrappable parts...): hits look it up in the parents of the collider.
/// </summary>
public interface IHitTarget
{
}
