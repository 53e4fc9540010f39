/*
 * Each time the component is enabled, copies the layer of the parent's SubpartSlot onto every
 * listed target and logs an error for each null entry. The slot is looked up in Awake, and again
 * in OnEnable if it was not found then. ValidateChildRenderers reports child MeshRenderers whose
 * GameObjects are not in the target list, since those keep their own layer.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using UnityObject = UnityEngine.Object;

/// <summary>
/// Component which inherits SubpartSlot layer to defined set of transforms.
/// </summary>
[DisallowMultipleComponent]
public class SubpartLayer : MonoBehaviour
{
    [NotNull]
    [SerializeField]
    [Tooltip("Objects which inherit subpart slot layer")]
    private GameObject[] m_layerTargets = EmptyArray<GameObject>.Value;

    private SubpartSlot m_slot;

    #region Messages

    private void Awake()
    {
        m_slot = transform.parent.TryGetComponentSafe<SubpartSlot>();
    }

    private void OnEnable()
    {
        if (m_slot == null)
            m_slot = transform.parent.TryGetComponentSafe<SubpartSlot>();

        AssignLayer();
    }

    #endregion

    #region Members

    private void AssignLayer()
    {
        // With no slot found, the targets keep their current layers.
        if (m_slot != null)
        {
            var layer = m_slot.gameObject.layer;

            foreach (var targetGameObject in m_layerTargets)
                if (targetGameObject != null)
                    targetGameObject.layer = layer;
                else
                    Debug.LogError("SubpartLayer object is null " + gameObject.name + ", root " + transform.root.gameObject.name, gameObject);
        }
    }

    IEnumerable<string> ValidateChildRenderers()
    {
        // GetComponentsInChildren includes this object's own MeshRenderer and by default skips
        // inactive children.
        foreach (var renderer in GetComponentsInChildren<MeshRenderer>().Where(s => !ArrayHelper.Contains(m_layerTargets, s.gameObject)))
            yield return "SubpartLayer does not contain child MeshRenderer: " + renderer.transform.GetPath();
    }

    #endregion
}
