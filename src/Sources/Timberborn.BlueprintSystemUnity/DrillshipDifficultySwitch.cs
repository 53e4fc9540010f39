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
        int num = 0;
        float num2 = m_groups[0].Difficulty;
        for (int i = 1; i < m_groups.Length; i++)
        {
            float difficulty = m_groups[i].Difficulty;
            if ((difficulty < num2) ? (num2 > drillshipDifficulty) : (difficulty <= drillshipDifficulty))
            {
                num = i;
                num2 = difficulty;
            }
        }
        for (int j = 0; j < m_groups.Length; j++)
        {
            if (j != num)
            {
                GameObject[] objects = m_groups[j].Objects;
                foreach (GameObject gameObject in objects)
                {
                    gameObject.SetActive(value: false);
                }
            }
        }
        GameObject[] objects2 = m_groups[num].Objects;
        foreach (GameObject gameObject2 in objects2)
        {
            gameObject2.SetActive(value: true);
        }
    }
}
