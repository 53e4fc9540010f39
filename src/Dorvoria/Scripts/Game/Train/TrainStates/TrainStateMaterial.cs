/*
 * Swaps the material on listed renderers depending on whether the parent Train's State matches
 * m_activeStates. Awake fills any missing InactiveMaterial with the renderer's current material,
 * so the inactive state restores it. OnEnable subscribes UpdateState to TrainStateChanged and
 * applies it immediately, and OnDisable unsubscribes it.
 */
using System;
using UnityEngine;

public class TrainStateMaterial : MonoBehaviour
{
    [SerializeField, EnumFlag]
    TrainState m_activeStates = TrainState.Deploy;
    [SerializeField]
    Info[] m_renderers = EmptyArray<Info>.Value;

    Train m_train;
    Action m_updateState;

    [Serializable]
    public struct Info
    {
        public Renderer Renderer;
        public Material ActiveMaterial;
        [Tooltip("When null, original material is used instead")]
        public Material InactiveMaterial;

        public void SetActive(bool isActive)
        {
            if (Renderer != null)
                Renderer.material = (isActive ? ActiveMaterial : InactiveMaterial);
        }
    }

    void Awake()
    {
        m_train = GetComponentInParent<Train>();
        m_updateState = UpdateState;

        // This runs before the first UpdateState, so the captured material is the renderer's own
        // rather than ActiveMaterial. It writes through the array index because Info is a struct,
        // and a modified local copy would not persist.
        for (int i = 0; i < m_renderers.Length; i++)
        {
            if (m_renderers[i].InactiveMaterial == null && m_renderers[i].Renderer != null)
                m_renderers[i].InactiveMaterial = m_renderers[i].Renderer.material;
        }
    }

    void OnEnable()
    {
        if (m_train != null)
        {
            m_train.TrainStateChanged += m_updateState;

            UpdateState();
        }
    }

    void OnDisable()
    {
        if (m_train != null)
        {
            m_train.TrainStateChanged -= m_updateState;
        }
    }

    void UpdateState()
    {
        var isActive = (m_train != null) && ((m_activeStates & m_train.State) != 0);
        for (int i = 0; i < m_renderers.Length; i++)
        {
            m_renderers[i].SetActive(isActive);
        }
    }
}
