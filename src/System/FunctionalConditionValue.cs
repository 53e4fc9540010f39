/// <summary>
/// Mutable functional flag plus an owner. Setting IsFunctional notifies the owner only when the
/// value actually changes and an owner is set. IsOwnerFunctional is false without an owner.
/// </summary>
public class FunctionalConditionValue
{
    private bool m_isFunctional;
    private IFunctional m_owner = null!;

    public bool IsFunctional
    {
        get => m_isFunctional;
        set
        {
            if (value != m_isFunctional)
            {
                m_isFunctional = value;
                if (m_owner != null)
                {
                    m_owner.OnConditionChanged(this);
                }
            }
        }
    }

    public bool IsOwnerFunctional => m_owner != null && m_owner.IsFunctional;

    public IFunctional Owner
    {
        get => m_owner;
        set => m_owner = value;
    }
}
