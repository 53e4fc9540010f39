/*
 * Fades the alpha of each listed renderer's material from 0 to 1 after a delay, restarting
 * whenever the component is enabled.
 */
using System;
using UnityEngine;

public class MaterialFadeIn : MonoBehaviour
{
    [NotNull]
    [SerializeField] private Renderer[] m_renderers = Array.Empty<Renderer>();
    [SerializeField] private float m_delay = 0.1f;
    [SerializeField] private float m_duration = 0.1f;
    private float m_time;

    private void Awake()
    {
        foreach (var item in m_renderers)
        {
            // Gives each renderer its own material copy, so the fade doesn't change other objects
            // that share the original.
            item.material = new Material(item.sharedMaterial);
        }
    }
    private void OnEnable()
    {
        m_time = 0;
    }
    private void Update()
    {
        if (m_time <= m_delay + m_duration)
        {
            m_time += Time.deltaTime;
            foreach (var item in m_renderers)
            {
                var c = item.material.color;
                // With delay 0.1, duration 0.1 and time 0.15, alpha is 0.5; a zero duration jumps
                // straight to 1 once past the delay.
                c.a = m_duration > 0 ? Mathf.InverseLerp(m_delay, m_delay + m_duration, m_time) : m_time > m_delay ? 1 : 0;
                item.material.color = c;
            }
        }
    }
}
