/*
 * Animator-driven boarding drone that reports whether it is in the middle of a transition, and
 * whose SetState jumps straight to the end of the Underground or Open animation.
 */
using UnityEngine;

public class BoardingDrone_old : MonoBehaviour
{
    [SerializeField]
    [ReadOnlyField]
    private GameObject m_home;

    [SerializeField]
    private BoxCollider m_teleportBox;

    [SerializeField]
    private Animator m_animator;

    private float m_travelDistance;

    public bool IsTransitioning => m_animator.HasState(AnimatorHash.Surface) || m_animator.HasState(AnimatorHash.Underground);
    public BoxCollider TeleportBox => m_teleportBox;

    public void SetState(bool underground)
    {
        // Normalized time 1 on layer 0 lands on the final pose without playing the transition.
        m_animator.Play(underground ? AnimatorHash.Underground : AnimatorHash.Open, 0, 1f);
    }

    public void StartDeploy(ModuleBoardingDrone_old owner)
    {

    }

    public void Return()
    {

    }

    public void ServerUse(GameObject user)
    {
        Return();
    }
}
