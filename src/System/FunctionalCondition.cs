/// <summary>
/// Read-only view over a shared FunctionalConditionValue. Copies of the struct point to the same
/// value, so SetOwner on any copy sets the single owner.
/// </summary>
public struct FunctionalCondition
{
    private FunctionalConditionValue m_value;

    public IFunctional Owner => m_value.Owner;
    public bool IsFunctional => m_value.IsFunctional;
    public bool IsOwnerFunctional => m_value.IsOwnerFunctional;

    public FunctionalCondition(FunctionalConditionValue value)
    {
        m_value = value;
    }

    public void SetOwner(IFunctional owner)
    {
        m_value.Owner = owner;
    }

    public static implicit operator FunctionalCondition(FunctionalConditionValue value) => new(value);
}
