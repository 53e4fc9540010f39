using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A button to swap the selected language.
/// </summary>
public class LanguageButton : MonoBehaviour
{
    [SerializeField]
    private string m_languageCode = string.Empty;


    private Toggle m_toggle;


    /// <summary>
    /// Called when the component is being created.
    /// </summary>
    private void Awake()
    {
        m_toggle = GetComponent<Toggle>();

        m_toggle.onValueChanged.AddListener(OnValueChanged);
    }

    /// <summary>
    /// Called every frame.
    /// </summary>
    private void Update()
    {
        m_toggle.isOn = Options.Instance.LanguageCode.Equals(m_languageCode, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Raised when the toggle value is changed.
    /// </summary>
    private void OnValueChanged(bool arg0)
    {
        if (arg0)
        {
            Options.Instance.LanguageCode = m_languageCode;
            Options.Instance.Save();
        }
    }
}
