/// <summary>How the modules of a <see cref="GridContainer"/> changed.</summary>
public enum ModuleChangeKind
{
    Added,
    Removed,
}
