using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;
using System;

/// <summary>
/// Creates pan and zoom animation across a series of images, with subtitles.
/// Supports skipping the slideshow, see <see cref="SkipFromTime"/>.
/// </summary>
public class Slideshow : LocalizedBehaviour
{
    [NotNull]
    public Image Image1;
    [NotNull]
    public Image Image2;
    [NotNull]
    public TMP_Text SubtitleText;
    
    [Tooltip("Total slideshow time")]
    public float Duration = 5f;
    [Tooltip("Duration of the fade between slides")]
    public float FadeDuration = 1f;
    [Tooltip("Base localization id, e.g. intro")]
    public string LocalizationBaseId;
    [Tooltip("Delay before panning and zooming after switching to new slide")]
    public float PanStartDelay;
    [Tooltip("Delay after panning and zooming before switching to new slide")]
    public float PanStopDelay = 1f;
    [Tooltip("Time from which can be slideshow skipped, use at least some minimum time to prevent accidental skipping")]
    public float SkipFromTime = 1;

    public UnityEvent CompletedEvent;
    
    [Tooltip("Slides")]
    public Slide[] Slides;
    
    [Tooltip("Subtitles")]
    public Subtitle[] Subtitles;
    
    [Serializable]
    public struct Slide
    {
        public Sprite Image;
        public float StartZoom;
        public float EndZoom;
        public Vector2 StartPan;
        public Vector2 EndPan;
        public float StartTime;
    }

    [Serializable]
    public struct Subtitle
    {
        public string Id;
        [TextArea(3, 10)]
        public string Text;
        [NonSerialized]
        public string LocalizedText;
        public float StartTime;
        public float EndTime;
    }

    private float m_time;

    [Display]
    public float CurrentTime => m_time;

    private void Update()
    {
        float prevTime = m_time;
        m_time = Mathf.Min(m_time + Time.unscaledDeltaTime, Duration);
        UpdateSlideshow();
        if (prevTime < Duration && m_time >= Duration)
        {
            CompletedEvent.Invoke();
        }
    }

    /// <summary>
    /// Skips the slideshow and invokes <see cref="CompletedEvent"/>,
    /// only when the skip time has been passed.
    /// </summary>
    public void Skip()
    {
        if (m_time > SkipFromTime)
        {
            m_time = Duration - 0.0001f;
        }
    }

    private void UpdateSlideshow()
    {
        GetSlides(m_time, out Slide first, out Slide second, out float firstInterpolator, out float secondInterpolator, out float blend);
        ApplySlide(Image1, ref first, firstInterpolator, 1 - blend);
        ApplySlide(Image2, ref second, secondInterpolator, 1);
        
        if (GetSubtitle(m_time, out Subtitle subtitle))
        {
            SubtitleText.enabled = true;
            SubtitleText.text = subtitle.LocalizedText ?? subtitle.Text;
        }
        else
        {
            SubtitleText.enabled = false;
        }
    }

    private void ApplySlide(Image image, ref Slide slide, float i, float alpha)
    {
        image.overrideSprite = slide.Image;
        image.color = slide.Image != null ? new Color(1, 1, 1, alpha) : new Color(0, 0, 0, alpha);
        if (slide.Image != null)
        {
            float scale = Mathf.Lerp(slide.StartZoom, slide.EndZoom, i);
            Vector2 pan = Vector2.Lerp(slide.StartPan, slide.EndPan, i);
            Vector2 absThreshold = Vector2.one * (scale - 1) * 0.5f;
            pan = pan.Clamp(-absThreshold, absThreshold);
            image.transform.localScale = new Vector3(scale, scale, scale);
            image.rectTransform.anchoredPosition = Vector2.Scale(-pan, slide.Image.rect.size);
        }
    }

    private bool GetSubtitle(float time, out Subtitle subtitle)
    {
        for (int i = 0; i < Subtitles.Length; i++)
        {
            subtitle = Subtitles[i];
            if (time >= subtitle.StartTime && time < subtitle.EndTime)
            {
                return true;
            }
        }
        subtitle = new Subtitle();
        return false;
    }

    private void GetSlides(float time, out Slide first, out Slide second, out float firstInterpolator, out float secondInterpolator, out float blend)
    {
        for (int i = 0; i < Slides.Length - 1; i++)
        {
            first = Slides[i];
            second = Slides[i + 1];
            if (time >= first.StartTime && time < second.StartTime)
            {
                firstInterpolator = Mathf.Clamp01(Mathf.InverseLerp(first.StartTime + PanStartDelay, second.StartTime - FadeDuration - PanStopDelay, time));
                secondInterpolator = 0;
                blend = Mathf.Clamp01(Mathf.InverseLerp(second.StartTime - FadeDuration, second.StartTime, time));
                return;
            }
        }

        first = Slides[Slides.Length - 1];
        second = Slides[Slides.Length - 1];
        firstInterpolator = 1;
        secondInterpolator = 1;
        blend = 0;
    }

    protected override void Localize(LocalizationProcessor handler)
    {
        for (int i = 0; i < Subtitles.Length; i++)
        {
            ref Subtitle subtitle = ref Subtitles[i];
            handler.Process(LocalizationBaseId + "." + subtitle.Id, subtitle.Text, "Text for slideshow subtitle: " + subtitle.Id, ref subtitle.LocalizedText);
        }
    }
}
