/// <summary>
/// Carries how many seconds of Time.time a speed buff lasts.
/// </summary>
public struct SpeedBuffEvent
{
	public float EffectTime;

	public SpeedBuffEvent(float effectTime)
	{
		this.EffectTime = effectTime;
	}
}
