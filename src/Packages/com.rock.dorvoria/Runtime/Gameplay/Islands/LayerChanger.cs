/*
 * Whenever the component is enabled, sets the layer of each listed GameObject to m_layer. Only the
 * listed objects change, not their children, and disabling the component does not restore the old
 * layers.
 */
using UnityEngine;

public class LayerChanger : MonoBehaviour
{
    [SerializeField]
    [SingleLayer]
    [Tooltip("The layer the object should swap to")]
    int m_layer;

    [SerializeField]
    [Tooltip("GameObjects of which layer should be changed")]
    GameObject[] m_gameObjects = EmptyArray<GameObject>.Value;

#region UnityEvents

    void OnEnable() 
    {
        for (int i = 0; i < m_gameObjects.Length; i++)
        {
            m_gameObjects[i].layer = m_layer;
        }
    }

#endregion //UnityEvents
}
