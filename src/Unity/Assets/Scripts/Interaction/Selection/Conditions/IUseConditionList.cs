/// <summary>
/// Conditions of a use action: tests them for the current user (see <see cref="CurrentUserContext"/>)
/// and notifies the user of the one that failed.
/// </summary>
public interface IUseConditionList<in T> where T : class
{
    bool Test(T instance, UseConditionMode mask, out UseConditionInfo failedCondition);
    void Nofity(T instance, int conditionIndex);
}
