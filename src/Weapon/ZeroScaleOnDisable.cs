/*
 * Collapses the object to zero scale while disabled and restores the scale it had in Awake when
 * enabled again. It also runs in edit mode.
 */
using UnityEngine;

[ExecuteAlways]
public class ZeroScaleOnDisable : MonoBehaviour
{
    private Vector3 m_originalScale;

    private void Awake()
    {
        m_originalScale = transform.localScale;
    }

    private void OnEnable()
    {
        this.transform.localScale = m_originalScale;
    }

    private void OnDisable()
    {
        this.transform.localScale = Vector3.zero;
    }
}
