using UnityEngine;
using UnityEngine.Video;

/// <summary>Video shown in a UI screen: plays the given clip, stops when hidden.</summary>
public class UiVideoPlayer : MonoBehaviour
{
    [NotNull, SerializeField] private VideoPlayer m_player;

    public void Play(VideoClip clip)
    {
        m_player.Stop();
        m_player.clip = clip;
        if (clip != null)
            m_player.Play();
    }

    private void OnDisable() => m_player.Stop();
}
