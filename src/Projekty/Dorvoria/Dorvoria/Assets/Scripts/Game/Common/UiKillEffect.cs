using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// Definition for UI kill confirmation effect 
/// </summary>
[CreateAssetMenu(menuName = "Game/Kill icon definition")]
public class UiKillDefinition : Definition
{
    /// <summary>
    /// Minimum distance from which is the kill icon shown
    /// </summary>
    [Tooltip("Minimum distance from which is the kill icon shown")]
    public float IconMinDistance;
    /// <summary>
    /// Minimum distance from which is the kill audio played
    /// </summary>
    [Tooltip("Minimum distance from which is the kill audio played")]
    public float AudioMinDistance = 50;
    /// <summary>
    /// Sprite that show on the UI when something dies
    /// </summary>
    [NotNull]
    public Sprite Sprite;
    /// <summary>
    /// Audios to be played on various locations when something dies
    /// </summary>
    [NotNull]
    public AudioClip[] Clips;
}

/// <summary>
/// Component that shows icon and audio for killing confirmation ,
/// when attached to a health points of an object , after the object is killed this component will play audio and show icon for anyone killing it
/// </summary>
public class UiKillEffect : MonoBehaviour
{
    [SerializeField]
    [FormerlySerializedAs("m_icon")]
    [NotNull]
    private UiKillDefinition m_definition = null;

    public UiKillDefinition Definition { get => m_definition; set => m_definition = value; }

    [Validate("UiKillEffect component must be on the same GameObject as Health component")]
    protected bool ValidateHasHealth => TryGetComponent<Health>(out _);
}
