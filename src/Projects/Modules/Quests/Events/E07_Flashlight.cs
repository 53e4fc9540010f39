/*
 * Prompts the player to turn on the flashlight when the island is in the configured state and the
 * player's flashlight is available. The event completes once the light is on, or at once if the
 * quest was ever finished; otherwise it returns Default.
 */
using UnityEngine;

public class E07_Flashlight : EventQuest
{
    [SerializeField, NotNull]
    private TaskDescription m_turnOn;

    [SerializeField, NotNull]
    private IslandState m_state;
    
    private Flashlight m_flashlight;

    public override QuestState UpdateProgress(bool isActive)
    {
        if (QuestBehaviour.Quest.WasFinished)
            return QuestState.Completed;
        
        // TryCacheComponentSafe fills m_flashlight through the ref, so the component is kept after
        // the first successful lookup.
        if (Island.CurrentState == m_state && QuestBehaviour.Player.TryCacheComponentSafe(ref m_flashlight) &&
            m_flashlight.IsAvailable)
        {
            if (m_flashlight.IsOn)
                return QuestState.Completed;
            
            Actions.Add(m_turnOn, Progress.False);

            return QuestState.Active;
        }

        return QuestState.Default;
    }
}
