/*
 * Completes the paint-job achievement when it is not yet completed, the controller has no
 * authority, and the controller has a workshop id.
 */
using UnityEngine;

public class PaintJobAchievement : MonoBehaviour
{
    [NotNull] [SerializeField] private PaintCameraController m_controller;

    public void SetAchievement()
    {
        if (!Achievements.PaintjobApplied.IsCompleted && !m_controller.HasAuthority && m_controller.HasWorkshopId)
        {
            Achievements.PaintjobApplied.SetCompleted();
        }
    }
}
