/*
 * Switches between first- and third-person presentation by this component's enabled state:
 * enabling activates the first-person objects and deactivates the third-person ones, disabling
 * does the reverse, and each Element object is moved to the matching pivot. Switched is raised
 * with this component after every switch.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

public class FirstPerson : MonoBehaviour
{
    [NotNull]
    [SerializeField]
    private Object[] m_firstPersonObjects = EmptyArray<Object>.Value;

    [NotNull]
    [SerializeField]
    private Object[] m_thirdPersonObjects = EmptyArray<Object>.Value;

    [SerializeField]
    private Element[] m_elements = EmptyArray<Element>.Value;

    public Action<FirstPerson> Switched;
    
    private void OnEnable()
    {
        SetFirstPerson(true);

        Switched?.Invoke(this);
    }

    private void OnDisable()
    {
        SetFirstPerson(false);
        
        Switched?.Invoke(this);
    }
    
    private void SetFirstPerson(bool enable)
    {
        new ReadOnlySpan<Object>(m_firstPersonObjects).SetActive(enable);
        new ReadOnlySpan<Object>(m_thirdPersonObjects).SetActive(!enable);

        foreach (Element element in m_elements)
        {
            // SetParent with false keeps the local values, so local position and rotation are
            // reset afterwards to seat the object exactly on its pivot.
            element.Object.transform.SetParent(enable ? element.FirstPersonPivot.transform : element.ThirdPersonPivot.transform, false);
            element.Object.transform.localPosition = Vector3.zero;
            element.Object.transform.localRotation = Quaternion.identity;
        }
    }

    /// <summary>
    /// Pairs one object with the two pivots it moves between; all three must be set.
    /// </summary>
    [Serializable]
    public struct Element
    {
        [NotNull] 
        public GameObject Object;
        
        [NotNull] 
        public GameObject FirstPersonPivot;

        [NotNull] 
        public GameObject ThirdPersonPivot;
    }
}
