using System.Collections.Generic;

/// <summary>Debug shapes are drawn by category; the dev settings say which categories are on.</summary>
public static class DebugShapeRenderer
{
    private static readonly HashSet<string> m_enabledCategories = new HashSet<string>();

    public static void SetEnabledCategories(IEnumerable<string> categories)
    {
        m_enabledCategories.Clear();
        if (categories != null)
            m_enabledCategories.UnionWith(categories);
    }
}
