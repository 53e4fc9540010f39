/*
 * Asset that maps physics materials to lists of footstep clips, with a default list for materials
 * it does not list. Play picks a random clip for the surface and, when clips are ordered per foot,
 * restricts the choice to the given foot's clips.
 */
using JetBrains.Annotations;
using UnityEngine;

[CreateAssetMenu(menuName = "Game/Audio Material Definition")]
public class AudioMaterialDefinition : ScriptableObject
{
    [Tooltip("Number of feet, clips are in order: Foot 0, Foot 1, Foot 0, Foot 1...")]
    [SerializeField]
    private int m_footCount = 2;

    [SerializeField]
    private Element[] m_elements;

    [NotNull]
    [SerializeField]
    private AudioClip[] m_defaultClips = EmptyArray<AudioClip>.Value;

    [HelpBox(MessageType = HelpBoxMessageType.Info)]
    protected string Help => "Each foot can have individual clips, clip ordering for two feet: Left, Right, Left, Right...\r\nSetting feet count to one or zero will disable foot-specific clips.";

    /// <summary>
    /// The first element with a matching material wins, and null clip arrays become empty.
    /// </summary>
    public ArrayReader<AudioClip> GetClips(PhysicsMaterial material)
    {
        foreach (var element in m_elements)
        {
            if (element.Material == material)
                return element.Clips ?? EmptyArray<AudioClip>.Value;
        }

        return m_defaultClips ?? EmptyArray<AudioClip>.Value;
    }

    public void Play(int footIndex, PhysicsMaterial material, AudioSource source)
    {
        var clips = GetClips(material);
        // Per-foot choice needs more than one foot and at least one clip per foot; otherwise any
        // clip may play.
        if (m_footCount > 1 && clips.Count >= m_footCount)
        {
            // Foot f owns indices f, f + footCount and so on; with 5 clips and 2 feet, foot 0 gets
            // (5-0-1)/2+1 = 3 clips (0, 2, 4) and foot 1 gets 2 clips (1, 3).
            var count = (clips.Count - footIndex - 1) / m_footCount + 1;
            var index = Random.Range(0, count) * m_footCount + footIndex;
            source.PlayOneShot(clips[index]);
        }
        else if (clips.Count > 0)
        {
            var index = Random.Range(0, clips.Count);
            source.PlayOneShot(clips[index]);
        }
    }

    [System.Serializable]
    public struct Element
    {
        public PhysicsMaterial Material;

        [NotNull]
        public AudioClip[] Clips;
    }
}
