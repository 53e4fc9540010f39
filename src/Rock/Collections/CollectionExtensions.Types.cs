using System.Collections;

public static partial class CollectionExtensions
{
    // The first item that is a T; null (default) when there is none.
    public static T FirstOfType<T>(this IEnumerable items)
    {
        foreach (var item in items)
        {
            if (item is T result)
                return result;
        }
        return default;
    }
}
