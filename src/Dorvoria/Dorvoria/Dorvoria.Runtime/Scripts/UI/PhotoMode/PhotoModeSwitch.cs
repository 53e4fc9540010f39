/*
 * Toggles the photo mode camera on its input action. The cached prefab instance is created on
 * first use and shown, and later presses flip its active state. Photo mode can also deactivate
 * itself through its own global input.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class PhotoModeSwitch : MonoBehaviour
{
    [NotNull]
    [SerializeField]
    private InputComponent m_inputComponent = null;

    [NotNull]
    [SerializeField]
    private InputActionReference m_inputAction = null;

    [NotNull]
    [SerializeField]
    private GameObject m_photoCameraPrefab = null;

    private void Update()
    {
        if (m_inputComponent.HasInput && m_inputAction.action.triggered)
        {
            var instance = PrefabSingletonCache.Instance.GetPrefabInstance(m_photoCameraPrefab, out bool isNew);
            instance.SetActive(isNew || !instance.activeSelf);
        }
    }
}
