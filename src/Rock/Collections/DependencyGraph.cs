/// <summary>
/// Items and the items each depends on (added right after it), resolved into an order where every item comes after
/// its dependencies. A cycle is broken at the item that closes it: that dependency is dropped and the item reported.
/// </summary>
public class DependencyGraph
{
    private readonly List<int> m_starts;
    private readonly List<int> m_dependencies;

    public int Count => m_starts.Count;

    public DependencyGraph(int itemCapacity, int dependencyCapacity)
    {
        m_starts = new List<int>(itemCapacity);
        m_dependencies = new List<int>(dependencyCapacity);
    }

    /// <summary>Adds an item; the dependencies added next are its own.</summary>
    public int AddItem()
    {
        m_starts.Add(m_dependencies.Count);
        return m_starts.Count - 1;
    }

    /// <summary>The last added item depends on the item of this index.</summary>
    public void AddDependency(int item) => m_dependencies.Add(item);

    /// <summary>Puts the dependencies of each item in index order, so that the order resolved does not depend on the order they were added.</summary>
    public void SortDependencies()
    {
        for (int i = 0; i < Count; i++)
            m_dependencies.Sort(m_starts[i], End(i) - m_starts[i], null);
    }

    /// <summary>Item indices in dependency order (otherwise in index order); the positions (in that order) of the items whose cycle was broken go to <paramref name="brokenItems"/>.</summary>
    public int[] Resolve(List<int> brokenItems)
    {
        var result = new int[Count];
        var state = new byte[Count];
        var broken = new bool[Count];
        int count = 0;
        for (int i = 0; i < Count; i++)
            Visit(i, state, broken, result, ref count);
        for (int i = 0; i < result.Length; i++)
            if (broken[result[i]])
                brokenItems.Add(i);
        return result;
    }

    private int End(int item) => item + 1 < m_starts.Count ? m_starts[item + 1] : m_dependencies.Count;

    private void Visit(int item, byte[] state, bool[] broken, int[] result, ref int count)
    {
        if (state[item] != 0)
            return;
        state[item] = 1;
        for (int d = m_starts[item], end = End(item); d < end; d++)
        {
            int dependency = m_dependencies[d];
            if (state[dependency] == 1)
                broken[item] = true;
            else
                Visit(dependency, state, broken, result, ref count);
        }
        state[item] = 2;
        result[count++] = item;
    }
}
