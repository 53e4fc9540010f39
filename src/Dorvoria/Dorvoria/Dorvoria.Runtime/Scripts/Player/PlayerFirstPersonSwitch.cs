/*
 * Looks up the CameraPriority on the camera of the parent ToolUser once in Awake. While enabled,
 * it registers its first-person objects in that camera's ToggledObjects and its third-person
 * objects in DisabledObjects. Disabling removes both sets. Nothing happens if no ToolUser, camera
 * or CameraPriority is found.
 */
using UnityEngine;

public class PlayerFirstPersonSwitch : MonoBehaviour
{
    [NotNull]
    [SerializeField]
    private Object[] m_firstPersonObjects = EmptyArray<Object>.Value;
    
    [NotNull]
    [SerializeField]
    private Object[] m_thirdPersonObjects = EmptyArray<Object>.Value;

    private CameraPriority m_firstPersonCamera;

    private void Awake()
    {
        var user = GetComponentInParent<ToolUser>();
        m_firstPersonCamera = user != null && user.Camera != null && user.Camera.TryGetComponent<CameraPriority>(out var priority) ? priority : null;
    }

    private void OnEnable()
    {
        if (m_firstPersonCamera != null)
        {
            foreach (var @object in m_firstPersonObjects)
                m_firstPersonCamera.ToggledObjects.Add(@object);
            foreach (var @object in m_thirdPersonObjects)
                m_firstPersonCamera.DisabledObjects.Add(@object);
        }
    }

    private void OnDisable()
    {
        if (m_firstPersonCamera != null)
        {
            foreach (var @object in m_firstPersonObjects)
                m_firstPersonCamera.ToggledObjects.Remove(@object);
            foreach (var @object in m_thirdPersonObjects)
                m_firstPersonCamera.DisabledObjects.Remove(@object);
        }
    }
}
