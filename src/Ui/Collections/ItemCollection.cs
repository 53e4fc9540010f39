using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>An element of a UI list showing one data item; the list reuses its elements for new data.</summary>
public abstract class ItemElement<T> : MonoBehaviour
{
    public abstract void SetData(in T data);
}

/// <summary>Instances of a template under a container: reused in order, the ones left over are deactivated.</summary>
public class ItemCollectionStorage
{
    /// <summary>Edit in progress: elements are taken in order from the start, the rest is deactivated on dispose.</summary>
    public struct Token : IDisposable
    {
        private ItemCollectionStorage m_storage;

        internal Token(ItemCollectionStorage storage) { m_storage = storage; }

        public void Dispose()
        {
            m_storage?.Finish();
            m_storage = null;
        }
    }

    protected int m_usedCount;

    public Token Restart()
    {
        m_usedCount = 0;
        return new Token(this);
    }

    protected virtual void Finish() { }
}

public class ItemCollectionStorage<TElement> : ItemCollectionStorage where TElement : Component
{
    private readonly List<TElement> m_elements = new List<TElement>();
    private TElement[] m_active = EmptyArray<TElement>.Value;

    /// <summary>The elements in use since the last restart.</summary>
    public ArraySlice<TElement> Elements => new ArraySlice<TElement>(m_active, 0, Math.Min(m_usedCount, m_active.Length));

    public TElement Next(TElement template, Transform container)
    {
        if (m_usedCount >= m_elements.Count)
        {
            m_elements.Add(UnityEngine.Object.Instantiate(template, container != null ? container : template.transform.parent));
        }
        var element = m_elements[m_usedCount++];
        element.gameObject.SetActive(true);
        ArrayHelper.EnsureCapacity(ref m_active, m_usedCount);
        m_active[m_usedCount - 1] = element;
        return element;
    }

    protected override void Finish()
    {
        for (int i = m_usedCount; i < m_elements.Count; i++)
        {
            if (m_elements[i] != null)
                m_elements[i].gameObject.SetActive(false);
        }
        if (m_active.Length > m_usedCount)
            Array.Clear(m_active, m_usedCount, m_active.Length - m_usedCount);
    }
}

/// <summary>A UI list of data items, each shown by an instance of the template element.</summary>
[Serializable]
public class ItemCollection<T, TElement> where TElement : ItemElement<T>
{
    [SerializeField, Tooltip("Element instantiated for each item (kept inactive)")]
    private TElement m_template;
    [SerializeField, Tooltip("Parent of the elements, the template's parent when empty")]
    private Transform m_container;

    [NonSerialized] private ItemCollectionStorage<TElement> m_storage;

    public TElement Template => m_template;
    public ItemCollectionStorage<TElement> Storage => m_storage ??= new ItemCollectionStorage<TElement>();

    /// <summary>Starts filling the list again; the elements not added before the token is disposed are deactivated.</summary>
    public ItemCollectionStorage.Token Clear() => Storage.Restart();

    public TElement Add(in T data)
    {
        var element = Storage.Next(m_template, m_container);
        element.SetData(data);
        return element;
    }

    public void SetData<TEnumerator>(TEnumerator items) where TEnumerator : IEnumerator<T>
    {
        using (Clear())
        {
            while (items.MoveNext())
                Add(items.Current);
        }
    }
}

[Serializable]
public class ItemCollection<T> : ItemCollection<T, ItemElement<T>>
{
}

public static class ItemCollectionExtensions
{
    /// <summary>Shows the indices start, start + 1, ... start + count - 1.</summary>
    public static void SetData<TElement>(this ItemCollection<int, TElement> collection, int count, int start) where TElement : ItemElement<int>
    {
        using (collection.Clear())
        {
            for (int i = 0; i < count; i++)
                collection.Add(start + i);
        }
    }
}
