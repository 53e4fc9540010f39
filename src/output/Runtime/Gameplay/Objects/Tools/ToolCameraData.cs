/*
 * While enabled, pushes this tool's FOV scale and post-process profile to the user's camera. When
 * m_delay is positive the push waits m_delay seconds through a Routine. On disable it stops the
 * pending push and sends FOV scale 1 and no profile. Setting FovScale or PostProcess pushes the
 * new value at once.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class ToolCameraData : MonoBehaviour
{
    [SerializeField] 
    private float m_delay = 0.08f;
    
    [NotNull]
    [SerializeField] 
    private Tool m_tool;

    [SerializeField] 
    private float m_fovScale = 0.5f;

    [SerializeField] 
    private float m_fovChangeDuration = 0.2f;
    
    [SerializeField] 
    private VolumeProfile m_postProcessUrp;
    
    [SerializeField]
    private float m_profileChangeDuration = 0.2f;
    
    private Routine m_routine;
    
    public float FovScale
    {
        get => m_fovScale;
        set
        {
            m_fovScale = value;
            PushChanges();
        }
    }
    
    public VolumeProfile PostProcess
    {
        get => m_postProcessUrp;
        set
        {
            m_postProcessUrp = value;
            PushChanges();
        }
    }

    private void OnValidate()
    {
        m_routine?.Reset(delay: new WaitForSeconds(m_delay));
    }

    private void Awake()
    {
        m_routine = new Routine(this, PushChanges, new WaitForSeconds(m_delay));
    }

    private void OnEnable()
    {
        if (m_delay > 0)
        {
            m_routine.Restart();
        }
        else
        {
            PushChanges();
        }
    }

    private void OnDisable()
    {
        m_routine.Stop();
        PushChanges();
    }

    private void PushChanges()
    {
        if (m_tool.User.Camera != null)
        {
            // isActiveAndEnabled is already false inside OnDisable, which lets this same method
            // restore the defaults; the profile blend rate is 1/m_profileChangeDuration, which is
            // 5 per second for 0.2.
            m_tool.User.Camera.SetFovScale(isActiveAndEnabled ? m_fovScale : 1f, m_fovScale / m_fovChangeDuration);
            m_tool.User.Camera.SetPostProcess(isActiveAndEnabled ? m_postProcessUrp : null, 1f / m_profileChangeDuration);
        }
    }
}
