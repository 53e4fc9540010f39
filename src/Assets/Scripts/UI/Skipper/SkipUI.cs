using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Utilities;
using UnityEngine.UI;

/// <summary>
/// Progress UI for slideshow skipping.
/// </summary>
public class SkipUI : MonoBehaviour
{
    [UnityEngine.Tooltip("Toggles between the always visible mode and text fading mode (default)")]
    [SerializeField]
    private bool m_fadeText = true;
    
    [UnityEngine.Tooltip("The minimum opacity the text can reach")]
    [SerializeField]
    private float m_minOpacity = 0.2f;

    [UnityEngine.Tooltip("The frequency of the text fading")]
    [SerializeField]
    private float m_frequency = 0.4f;
    
    [UnityEngine.Tooltip("Time before the skip message dissapear")]
    [SerializeField]
    private float m_skipMessageTime = 10f;
    
    [UnityEngine.Tooltip("The time the button has to be pressed to skip")]
    [SerializeField]
    private float m_holdDownTime = 2;
    
    [UnityEngine.Tooltip("The text of the skip message")]
    [NotNull]
    [SerializeField]
    private TMP_Text m_text;

    [UnityEngine.Tooltip("Progress image, uses fill amount to display progress")]
    [NotNull]
    [SerializeField]
    private Image m_progressImage;

    [UnityEngine.Tooltip("Input actions to activate the skip")]
    [NotNull]
    [SerializeField]
    private InputActionReference[] m_skipActionDefinitions = Array.Empty<InputActionReference>();

    [NotNull]
    [SerializeField]
    private InputComponent m_inputComponent;

    [SerializeField]
    private UnityEvent m_onSkip;

    private float m_anyKeyTime;
    private float m_time;
    private float m_myKeyDownTime;

    private IDisposable m_anyKeyCallback;
    private bool m_firstPress;

    private void OnEnable()
    {
        m_progressImage.enabled = false;
        m_text.gameObject.SetActive(!m_fadeText);
        m_time = 0;
        m_firstPress = false;
        m_anyKeyCallback = InputSystem.onAnyButtonPress.Call(key => OnAnyKeyPressed(key));
    }

    private void OnDisable()
    {
        m_anyKeyCallback.Dispose();
    }

    private void Update()
    {
        UpdateInputDetection();
        UpdateTextFading();
        m_time += Time.unscaledDeltaTime;
    }

    private void UpdateInputDetection()
    {
        if (m_inputComponent.HasInput && IsSkipActionActive())
        {
            if (!m_firstPress)
            {
                m_myKeyDownTime = m_time;
                m_progressImage.fillAmount = 0;
                m_firstPress = true;
                m_progressImage.enabled = true;
            }
            else
            {
                float deltaTime = m_time - m_myKeyDownTime;
                float lerpValue = deltaTime / m_holdDownTime;
                m_progressImage.fillAmount = lerpValue;
                if (deltaTime > m_holdDownTime)
                {
                    m_firstPress = false;
                    m_onSkip.Invoke();
                }
            }
        }
        else
        {
            if (m_firstPress)
            {
                m_time = 0;
            }
            m_progressImage.enabled = false;
            m_firstPress = false;
        }
    }

    private void OnAnyKeyPressed(InputControl key)
    {
        if (!m_text.gameObject.activeSelf)
        {
            m_text.gameObject.SetActive(true);
            m_time = 0.0f;
        }

        m_anyKeyTime = m_time;
    }

    private bool IsSkipActionActive()
    {
        foreach (InputActionReference action in m_skipActionDefinitions)
        {
            if (action.action.IsPressed())
            {
                return true;
            }
        }
        return false;
    }

    private void UpdateTextFading()
    {
        if (!m_fadeText)
        {
            return;
        }
        
        if (m_text.gameObject.activeSelf && m_time > m_anyKeyTime + m_skipMessageTime)
        {
            m_text.gameObject.SetActive(false);
        }

        if (!m_progressImage.enabled)
        {
            m_text.color = new Color(m_text.color.r, m_text.color.g, m_text.color.b, CalculateOpacity(m_time));
        }
        else if(m_text.color.a != 1)
        {
            m_text.color = new Color(m_text.color.r, m_text.color.g, m_text.color.b, 1);
        }
    }

    private float CalculateOpacity(float time)
    {
        float t = 0.5f * (1 + Mathf.Cos(2f * Mathf.PI * m_frequency * time));
        return m_minOpacity + (1 - m_minOpacity) * t;
    }
}
