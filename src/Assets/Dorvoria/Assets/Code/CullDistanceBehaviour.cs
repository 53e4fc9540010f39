using System.Linq;
using UnityEngine;

public class CullDistanceBehaviour : MonoBehaviour
{
    [SerializeField, NotNull]
    Behaviour[] m_culledBehaviour = EmptyArray<Behaviour>.Value;

    [SerializeField, NotNull]
    GameObject[] m_culledObjects = EmptyArray<GameObject>.Value;

    [SerializeField]
    CullBand m_band;

    CullSphere m_cullSphere;

    /// <summary>Gets or sets behaviours which are disabled in distance culling</summary>
    public Behaviour[] CulledBehaviour
    {
        get => m_culledBehaviour;
        set => m_culledBehaviour = value;
    }

    /// <summary>Gets or sets objects which are disabled in distance culling</summary>
    public GameObject[] CulledObjects
    {
        get => m_culledObjects;
        set => m_culledObjects = value;
    }

    /// <summary>Gets or sets distance band</summary>
    public CullBand Band
    {
        get => m_band;
        set => ChangeBand(value);
    }

    /// <summary>Gets cull sphere owning this behaviour</summary>
    [Display]
    public CullSphere CullSphere => m_cullSphere;

    /// <summary>Gets a value indicating whether this behaviour is visible</summary>
    public bool IsVisible
    {
        get
        {
            return m_cullSphere == null || m_cullSphere.CurrentBand <= m_band;
        }
    }

    /// <summary>Gets a value indicating whether there is only one object in the each band</summary>
    [Validate("CullDistanceBehaviour with same band already exists", Mode = ValidationInspectorMode.Run)]
    protected bool ValidateSingleBand
    {
        get
        {
            return !GetComponents<CullDistanceBehaviour>().Any(s => s.m_band == m_band && s.GetComponentIndex() < GetComponentIndex());
        }
    }

    /// <summary>Awake is called when the script instance is being loaded</summary>
    protected virtual void Awake()
    {
        m_cullSphere = GetComponentInParent<CullSphere>();
    }

    private void OnEnable()
    {
        if (m_cullSphere != null)
        {
            m_cullSphere.Register(this);
        }
        else
        {
            // Fallback for objects without culling group
            SetInDistance(true);
        }
    }

    private void OnDisable()
    {
        if (m_cullSphere != null)
        {
            m_cullSphere.Unregister(this);
        }
    }

    public void ChangeBand(CullBand newBand)
    {
        if (m_band != newBand)
        {
            if (m_cullSphere?.Unregister(this) == true)
            {
                m_band = newBand;
                m_cullSphere?.Register(this);
            }
            else
            {
                m_band = newBand;
            }
        }
    }

    /// <summary>Sets a value indicating whether this behaviour is in distance</summary>
    public virtual void SetInDistance(bool isVisible)
    {
        foreach (var behaviour in m_culledBehaviour)
        {
            behaviour.enabled = isVisible;
        }
        foreach (var item in m_culledObjects)
        {
            item.SetActive(isVisible);
        }
    }

    // Culled renderers must be disabled, because culling is done on CPU side, which increases CPU time when any of the renderers are active
    [Validate(Mode = ValidationInspectorMode.Run)]
    protected ValidationErrors ValidateTargetsDisabled()
    {
        string[] errors = EmptyArray<string>.Value;
        ValidateObjects(m_culledBehaviour, ref errors);
        ValidateObjects(m_culledObjects, ref errors);

        if (errors.Length == 0)
        {
            return ValidationErrors.None;
        }
        else
        {
            return ValidationErrors.Create("CulledBehaviour and CulledObjects must be inactive: " + errors.JoinString(", "), true);
        }
    }

    protected static void ValidateObjects(Object[] objects, ref string[] errors)
    {
        foreach (var obj in objects)
        {
            if (obj != null && obj.GetActive())
            {
                if (ValidationAttributeContext.Current.ApplyFix)
                {
                    EditorUtils.RecordUndo(obj, "Set inactive");
                    obj.SetActive(false);
                    EditorUtils.SetDirty(obj);
                }
                else
                {
                    errors = errors.Append(obj.name);
                }
            }
        }
    }
}
