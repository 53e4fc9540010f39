/*
 * On the server, makes the rigidbody a falling, non-kinematic body while this component is enabled
 * and returns it to kinematic without gravity when it is disabled.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Networking;

internal class DroneDeath : MonoBehaviour
{
    [NotNull]
    [SerializeField]
    private Rigidbody m_rigidBody;

    private void OnEnable()
    {
        if (NetworkServer.active)
        {
            m_rigidBody.isKinematic = false;
            m_rigidBody.useGravity = true;
        }
    }

    private void OnDisable()
    {
        if (NetworkServer.active)
        {
            m_rigidBody.isKinematic = true;
            m_rigidBody.useGravity = false;
        }
    }
}
