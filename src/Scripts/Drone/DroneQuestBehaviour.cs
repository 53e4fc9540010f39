/*
 * On the server, sets the Work animator bool locally and sends it by RPC, and each receiving
 * instance applies the same value. Calls to SetWorkState where NetworkServer is not active do
 * nothing.
 */
using UnityEngine;
using UnityEngine.Networking;

public class DroneQuestBehaviour : NetworkBehaviour
{
    [NotNull, SerializeField] private Animator m_droneAnimator;

    private static readonly int m_workParameter = Animator.StringToHash("Work");
    static readonly RpcCall<DroneQuestBehaviour, bool> m_workAnimation = new RpcCall<DroneQuestBehaviour, bool>((comp, state) => comp.OnRpcWorkAnimation(state), true);
    
    public void SetWorkState(bool state)
    {
        if (NetworkServer.active)
        {
            m_droneAnimator.SetBool(m_workParameter, state);
            m_workAnimation.CallRpc(this, state);
        }
    }
    void OnRpcWorkAnimation(bool state)
    {
        m_droneAnimator.SetBool(m_workParameter, state);
    }
}
