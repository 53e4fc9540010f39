public static partial class CrewExtensions
{
    /// <summary>Whether the crew's definition has a group of the cog group type T.</summary>
    public static bool TryFindCogGroup<T>(CrewBase crew) where T : CrewGroupType
    {
        foreach (var group in crew.Groups)
        {
            if (group.Definition.GroupType is T)
                return true;
        }
        return false;
    }
}
