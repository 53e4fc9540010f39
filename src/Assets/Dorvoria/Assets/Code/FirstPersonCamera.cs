using UnityEngine;
using UnityEngine.Rendering;

public class FirstPersonCamera : MonoBehaviour
{
    [SerializeField, NotNull]
    Camera m_camera;

    [SerializeField, NotNull]
    Volume m_volumeUrp;

    float m_fovScale = 1;
    float m_targetFovScale = 1;
    float m_fovScaleChangeSpeed = 1;
    float m_profileSpeed = 1;

    /// <summary>Gets main camera which is used while generic first person camera exists</summary>
    public Camera Camera => m_camera;

    /// <summary>Gets a multiplier of FOV option</summary>
    public float FovScale => m_fovScale;

    /// <summary>Gets a value of <see cref="FovScale"/> to be lerped to   </summary>
    public float TargetFovScale => m_targetFovScale;

    /// <summary>Lerps to new values</summary>
    private void LateUpdate()
    {
        m_fovScale = Mathf.MoveTowards(m_fovScale, m_targetFovScale, m_fovScaleChangeSpeed * Time.deltaTime);
        m_camera.fieldOfView = Options.Instance.Fov * m_fovScale;
        m_volumeUrp.weight = Mathf.MoveTowards(m_volumeUrp.weight, m_profileSpeed > 0 ? 1 : 0, Mathf.Abs(m_profileSpeed) * Time.deltaTime);
    }

    /// <summary>
    /// Sets <see cref="TargetFovScale"/> which is then changed by <paramref name="fovScaleChangeSpeed"/> over time. <br/>
    /// Value of <see cref="FovScale"/> is also multiplied to FOV option
    /// </summary>
    public void SetFovScale(float fovScale, float fovScaleChangeSpeed)
    {
        m_targetFovScale = fovScale;
        m_fovScaleChangeSpeed = fovScaleChangeSpeed;
    }

    /// <summary>
    /// Changes <see cref="VolumeProfile"/> weight. <br/>
    /// If <paramref name="profile"/> equals null, it is removed
    /// </summary>
    /// <param name="profile">New profile or null</param>
    /// <param name="profileWeightChangeSpeed">Weight per second. Absolute number is used for change speed and sign is used as intended direction</param>
    public void SetPostProcess(VolumeProfile profile, float profileWeightChangeSpeed)
    {
        m_profileSpeed = profileWeightChangeSpeed * (profile != null ? 1 : -1);
        if (profile != null)
        {
            m_volumeUrp.profile = profile;
        }
    }

    /// <summary>Validates camera components and transform</summary>
    [Validate]
    private ValidationErrors ValidateCameraPriority()
    {
        var errors = ValidationErrors.None;
        if (!Application.isPlaying && m_camera.TryGetComponentSafe<CameraPriority>(out var cameraPriority))
        {
            foreach (var item in cameraPriority.ToggledObjects)
            {
                errors += item.ValidateActivation(false);
            }
            foreach (var item in cameraPriority.DisabledObjects)
            {
                errors += item.ValidateActivation(true);
            }
        }
        return errors;
    }
}
