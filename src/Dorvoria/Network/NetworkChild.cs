/*
 * Base for components a NetworkParent manages. The parent hands itself and the child's index in
 * through OnAwake, and subclasses implement the client-clear, server-spawn and observer-change
 * callbacks. HasParent passes for a root prefab or when some parent above lists this component.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

public abstract class NetworkChild : MonoBehaviour
{
    /// <summary>
    /// Stays -1 until OnAwake assigns it.
    /// </summary>
    int m_childIndex = -1;
    NetworkParent m_parent;

    #region Public Properties

    public NetworkParent NetworkParent => m_parent;
    public int ChildIndex => m_childIndex;

    [Validate("NetworkChild does not have NetworkParent")]
    protected bool HasParent => transform.parent == null && gameObject.IsPrefab()
                                || GetComponentsInParent<NetworkParent>(true).Any(s => s.Children.Contains(this));

    #endregion Public Properties

    #region Public Methods

    public abstract void OnClientClear();
    public abstract void OnServerSpawn();
    public abstract void OnObserverChanged(NetworkConnection clientConnection);

    public void OnAwake(NetworkParent parent, int childIndex)
    {
        m_parent = parent;
        m_childIndex = childIndex;
    }

    #endregion Public Methods
}
