/// <summary>
/// Sets the event flag for every subclass; the HUD shows these with event styling.
/// </summary>
public abstract class EventQuest : Quest
{
	public EventQuest()
	{
		m_isEvent = true;
	}
}
