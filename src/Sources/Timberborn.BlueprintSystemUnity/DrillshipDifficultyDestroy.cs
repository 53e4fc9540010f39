/*
 * Removes its own GameObject on Awake when the current drillship difficulty setting lies outside
 * the inclusive range m_minimumDifficulty to m_maximumDifficulty.
 */
using UnityEngine;

public class DrillshipDifficultyDestroy : MonoBehaviour
{
    /// <summary>
    /// These strings equal the names of the two serialized fields below.
    /// </summary>
    public static readonly string MinimumDifficultyName = "m_minimumDifficulty";

    public static readonly string MaximumDifficultyName = "m_maximumDifficulty";

    [SerializeField]
    [Tooltip("Minimum difficulty on which is the object available (inclusive).")]
    private float m_minimumDifficulty;

    [SerializeField]
    [Tooltip("Maximum difficulty on which is the object available (inclusive).")]
    private float m_maximumDifficulty = 2f;

    private void Awake()
    {
        float drillshipDifficulty = GameSettings.Current.DrillshipDifficulty;
        // Both bounds are kept: with the default range 0 to 2, difficulty 2 survives and 2.5 is
        // destroyed.
        if (drillshipDifficulty < m_minimumDifficulty || drillshipDifficulty > m_maximumDifficulty)
        {
            Object.Destroy(base.gameObject);
        }
    }
}
