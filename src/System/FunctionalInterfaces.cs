/// <summary>Object whose functionality depends on conditions; notified when one of them changes.</summary>
public interface IFunctional
{
    bool IsFunctional { get; }
    void OnConditionChanged(FunctionalCondition condition);
}

/// <summary>Component providing a condition of the functionality of its object.</summary>
public interface IFunctionalCondition
{
    FunctionalCondition Condition { get; }
}

/// <summary>Object which can be started and stopped (e.g. a machine producing energy).</summary>
public interface IRunning
{
    bool IsRunning { get; set; }
}
