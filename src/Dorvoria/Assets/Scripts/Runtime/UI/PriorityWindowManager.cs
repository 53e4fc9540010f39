/// <summary>
/// Declares a distinct DorvoriaScreenManager specialization with no members of its own.
/// </summary>
public class PriorityWindowManager : DorvoriaScreenManager<PriorityWindowManager>
{
}
