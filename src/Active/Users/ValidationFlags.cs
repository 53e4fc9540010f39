/// <summary>How a user not yet active is validated by <see cref="ActiveUsers.IsActiveUser"/>.</summary>
public enum ValidationFlags
{
    /// <summary>Only active users are valid.</summary>
    None,
    /// <summary>A user passing the use rules is valid too.</summary>
    OnDemand,
    /// <summary>A user passing the use rules is valid even when the user limit is reached.</summary>
    OnDemandMultiUser,
    Default = OnDemand,
    All = OnDemandMultiUser,
}
