/*
 * On Awake, activates one group of objects, chosen by the game's drillship difficulty setting, and
 * deactivates the objects of every other group. Nothing changes when no groups are set.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

public class DrillshipDifficultySwitch : MonoBehaviour
{
    [Serializable]
    public struct Element
    {
        [Tooltip("Difficulty threshold")]
        public float Difficulty;

        [NotNull]
        [Tooltip("Objects enabled when difficulty is lower than or equal to threshold")]
        public GameObject[] Objects;
    }

    [SerializeField]
    [Tooltip("The group with difficulty closest to game settings from bottom will be activated, other groups will be deactivated")]
    private Element[] m_groups = EmptyArray<Element>.Value;

    private void Awake()
    {
        if (m_groups.Length == 0)
        {
            return;
        }
        float drillshipDifficulty = GameSettings.Current.DrillshipDifficulty;
        int selected = 0;
        float selectedDifficulty = m_groups[0].Difficulty;
        for (int i = 1; i < m_groups.Length; i++)
        {
            float difficulty = m_groups[i].Difficulty;
            // This keeps the highest threshold at or below the setting, or the lowest threshold
            // when all of them are above it. For example, with thresholds 2, 5 and 1 and a setting
            // of 3, threshold 2 is kept; with a setting of 0, threshold 1 replaces 2.
            if ((difficulty < selectedDifficulty) ? (selectedDifficulty > drillshipDifficulty) : (difficulty <= drillshipDifficulty))
            {
                selected = i;
                selectedDifficulty = difficulty;
            }
        }
        // Deactivation runs first, so an object listed in both the selected group and another
        // group ends up active.
        for (int j = 0; j < m_groups.Length; j++)
        {
            if (j != selected)
            {
                foreach (GameObject gameObject in m_groups[j].Objects)
                {
                    gameObject.SetActive(value: false);
                }
            }
        }
        foreach (GameObject gameObject in m_groups[selected].Objects)
        {
            gameObject.SetActive(value: true);
        }
    }
}
