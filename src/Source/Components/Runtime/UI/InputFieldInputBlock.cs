/*
 * Stops an InputActionAsset from reacting to the keyboard while a TMP input field has focus, by
 * limiting the asset to every other device. Update checks focus each frame, and SetInputBlock only
 * rewrites the device list when focus state changes. Disabling the component lifts the block by
 * setting the devices back to null.
 */
using TMPro;
using Rock.Collections;
using Rock.Unity;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Utilities;
using UnityEngine.EventSystems;

[DefaultExecutionOrder(2)]
public class InputFieldInputBlock : MonoBehaviour
{
    [NotNull][SerializeField] private InputActionAsset m_asset = default;
    /// <summary>
    /// Static scratch list shared by every instance; it is only filled inside the Temporary scope.
    /// </summary>
    private static ArrayList<InputDevice> m_tmpDevices = new ArrayList<InputDevice>(8);
    private TMP_InputField m_currentInputField = default;
    private bool m_isInputFieldActive = default;

    void OnDisable()
    {
        SetInputBlock(false);
    }

    void Update()
    {
        // Active only when the selected object has a TMP_InputField that is focused.
        var isActive = EventSystem.current != null && EventSystem.current.currentSelectedGameObject.TryCacheComponentSafe(ref m_currentInputField) && m_currentInputField.isFocused;
        SetInputBlock(isActive);
    }

    private void SetInputBlock(bool isActive)
    {
        if (m_isInputFieldActive != isActive)
        {
            m_isInputFieldActive = isActive;
            if (m_isInputFieldActive)
            {
                using (m_tmpDevices.Temporary())
                {
                    AddDevicesExceptKeyboard(ref m_tmpDevices);
                    m_asset.devices = new ReadOnlyArray<InputDevice>(m_tmpDevices.Data, 0, m_tmpDevices.Count);
                }
            }
            else
            {
                // Null devices lets the asset use every device again.
                m_asset.devices = null;
            }
        }
    }

    private void AddDevicesExceptKeyboard(ref ArrayList<InputDevice> results)
    {
        foreach (var device in InputSystem.devices)
        {
            if (device is Keyboard)
            {
                continue;
            }

            results.Add(device);
        }
    }
}
