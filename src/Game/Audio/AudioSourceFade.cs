using UnityEngine;

/// <summary>
/// Ramps an AudioSource's volume by DeltaVolume per second on each Update. It starts playback when
/// fading in, stops it at silence, and ends the fade by setting DeltaVolume to 0.
/// </summary>
public struct AudioSourceFade
{
    public AudioSource Source;
    public float DeltaVolume;
    
    /// <summary>
    /// Being a struct, this must be called on the stored instance; on a copy, the original keeps
    /// fading.
    /// </summary>
    public void Update(float deltaTime)
    {
        if (DeltaVolume != 0)
        {
            var volume = Source.volume + DeltaVolume * deltaTime;
            if (volume <= 0)
            {
                Source.volume = 0;
                DeltaVolume = 0;
                if (Source.isPlaying)
                {
                    Source.Stop();
                }
            }
            else
            {
                if (!Source.isPlaying)
                {
                    Source.Play();
                }
                // With volume 0.9, DeltaVolume 0.5 and deltaTime 0.4, the result of 1.1 is clamped
                // to 1 and the fade ends.
                if (volume >= 1)
                {
                    Source.volume = 1;
                    DeltaVolume = 0;
                }
                else
                {
                    Source.volume = volume;
                }
            }
        }
    }
}
