/*
 * Marks one achievement, chosen by id, as completed from a scene object, either for the local
 * player or, when m_triggerForAll is set, for every player through the server. The edit-mode
 * selector and the validator help pick an id that exists in Achievements.Lookup.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

public class SetAchievement : MonoBehaviour
{
    [NotNull]
    [SerializeField] private string m_achievementId = null;
    [SerializeField, Tooltip("Trigger achievement to all players, done by server.")] private bool m_triggerForAll = false;

    [Validate("Invalid achievement id")]
    public bool IsAchievementValid => m_achievementId != null ? Achievements.Lookup.Contains(m_achievementId) : false;

    [MenuButton(ButtonFlags.EditMode, Name = "Select...")]
    private string[] AchievementSelector
    {
        get => Achievements.Lookup.Keys.ToArray();
        // The editor supplies the chosen entries as an array, and only its first element is
        // stored.
        set => m_achievementId = value[0];
    }

    public void SetCompleted()
    {
        if (Achievements.Lookup.TryGetValue(m_achievementId, out var achievement))
        {
            // When m_triggerForAll is set but NetworkServer is not active, nothing happens and no
            // error is logged.
            if (m_triggerForAll)
            {
                if (NetworkServer.active)
                {
                    achievement.SetCompletedForAll();
                }
            }
            else
            {
                achievement.SetCompleted();
            }
        }
        else
        {
            Debug.LogError($"Achievement '{m_achievementId}' not found");
        }
    }
}
