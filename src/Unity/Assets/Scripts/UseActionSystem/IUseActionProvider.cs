/// <summary>
/// Holds named use actions and the store of their rpc events.
/// </summary>
public interface IUseActionProvider
{
    UseActionList Actions { get; }
    UseEventStore GetEvents(bool create);
}
