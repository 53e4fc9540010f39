/// <summary>
/// Handle of a target registered in <see cref="TargetStorage"/>. Adds the target on first update and removes it on demand.
/// </summary>
public struct TargetHandle
{
    #region Fields

    private RemapTable.Handle m_handle;

    #endregion

    #region Properties

    public bool IsValid => m_handle.IsValid;

    public RemapTable.Handle InternalHandle => m_handle;

    #endregion

    /// <summary>
    /// Updates the stored data, or adds the target to the storage when the handle is not valid yet.
    /// </summary>
    /// <param name="data">Target data to store.</param>
    public void Update(TargetData data)
    {
        if (m_handle.IsValid)
        {
            TargetStorage.Update(m_handle, data);
            return;
        }

        m_handle = TargetStorage.Add(data);
    }

    /// <summary>
    /// Removes the target from the storage and invalidates the handle.
    /// </summary>
    public void Remove()
    {
        if (m_handle.IsValid)
        {
            TargetStorage.Remove(m_handle);
            m_handle = default;
        }
    }
}
