/*
 * Plays a jump or landing sound for the surface under the character by passing the ground's shared
 * material and the audio source to a material-keyed sound definition.
 */
using JetBrains.Annotations;
using UnityEngine;

public class PlayerJumpLandingAudio : MonoBehaviour
{
    [NotNull]
    [SerializeField]
    private AudioMaterialDefinition m_definition;

    [NotNull]
    [SerializeField]
    private AudioSource m_source;

    [NotNull]
    [SerializeField]
    private CharacterActuator m_actuator;

    /// <summary>
    /// Unity calls this in the editor when the component is added or reset, filling both references
    /// from child and parent objects.
    /// </summary>
    private void Reset()
    {
        m_source = GetComponentInChildren<AudioSource>();
        m_actuator = GetComponentInParent<CharacterActuator>();
    }

    public void PlayRandomSound()
    {
        // Plays nothing when Ground is null.
        if (m_actuator.Ground != null)
            m_definition.Play(1, m_actuator.Ground.sharedMaterial, m_source);
    }
}
