/*
 * Asset describing one HUD message: localized title and text, icon, audio clip and a minimum
 * display time. It converts implicitly to HudMessageData, copying all five fields, which is how
 * HudMessagePlayer queues it. Localize runs the title and text through the localization processor,
 * and GenerateIds is an inspector button that calls base.GenerateLocalizationInfo.
 */
using Rock.Unity;
using UnityEngine;

public class HudMessageAsset : LocalizedScriptableObject
{
	[SerializeField]
	[Tooltip("Message title")]
	[LocalizedStringFormat("hud.message.{0}.title", "Hud message title (top left on HUD, captain speaking)")]
	private LocalizedString m_title = LocalizedString.Null;

	[SerializeField]
	[Tooltip("Message text")]
	[LocalizedStringFormat("hud.message.{0}.text", "Hud message text (top left on HUD, captain speaking)")]
	private LocalizedString m_text = LocalizedString.Null;

	[SerializeField]
	[Tooltip("Message icon")]
	private Sprite m_icon;

	[SerializeField]
	private AudioClip m_audioClip;

	[SerializeField]
	private float m_minDuration = 5f;

	public LocalizedString TitleLocalization
	{
		get { return m_title; }
		set { m_title = value; }
	}

	public LocalizedString TextLocalization
	{
		get { return m_text; }
		set { m_text = value; }
	}

	public Sprite Icon
	{
		get { return m_icon; }
		set { m_icon = value; }
	}

	public AudioClip AudioClip
	{
		get { return m_audioClip; }
		set { m_audioClip = value; }
	}

	public float MinDuration
	{
		get { return m_minDuration; }
		set { m_minDuration = value; }
	}

	/// <summary>
	/// The fields are read at conversion time, and a null asset throws here.
	/// </summary>
	public static implicit operator HudMessageData(HudMessageAsset asset) => new HudMessageData
	{
		Audio = asset.m_audioClip,
		MinDuration = asset.m_minDuration,
		Sprite = asset.m_icon,
		Text = asset.m_text,
		Title = asset.m_title
	};

	protected override void Localize(LocalizationProcessor handler)
	{
		handler.Process(ref m_title);
		handler.Process(ref m_text);
	}

	[FixedSpace(6f)]
	[Button]
	public void GenerateIds()
	{
		base.GenerateLocalizationInfo();
	}
}
