/*
 * GenericItemElement lists components for a handler, and GenericItemCollection reuses elements
 * from an ItemCollectionStorage, creating template copies under the container as needed and
 * passing each one with its data item to UpdateHandler.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

/// <summary>A list element with no code of its own: the list's update handler sets up its components.</summary>
public class GenericItemElement : MonoBehaviour
{
    [SerializeField, Tooltip("Components the update handler works with")]
    private Component[] m_components = EmptyArray<Component>.Value;

    public ArrayReader<Component> Components => m_components;

    public bool TryGet<T>(out T result) where T : Component
    {
        // The listed components are tried in order, then the element's own GameObject.
        foreach (var component in m_components)
        {
            if (component is T match)
            {
                result = match;
                return true;
            }
        }
        return TryGetComponent(out result);
    }

    public void SetText(string text)
    {
        // Falls back to the first TMP_Text among the children, inactive ones included; when none
        // exists the text is dropped.
        if (TryGet(out TMP_Text label) || (label = GetComponentInChildren<TMP_Text>(true)) != null)
            label.text = text;
    }
}

/// <summary>A UI list of data items shown by generic elements, set up by the update handler.</summary>
[Serializable]
public class GenericItemCollection<T>
{
    [SerializeField] private GenericItemElement m_template;
    [SerializeField] private Transform m_container;

    [NonSerialized] private ItemCollectionStorage<GenericItemElement> m_storage;

    public Action<GenericItemElement, T> UpdateHandler;

    /// <summary>
    /// Created on demand because a NonSerialized field is null after deserialization.
    /// </summary>
    public ItemCollectionStorage<GenericItemElement> Storage => m_storage ??= new ItemCollectionStorage<GenericItemElement>();

    public ItemCollectionStorage.Token Clear() => Storage.Restart();

    public GenericItemElement Add(T data)
    {
        var element = Storage.Next(m_template, m_container);
        // With no handler the element is activated but otherwise left as it was.
        UpdateHandler?.Invoke(element, data);
        return element;
    }

    public void SetData<TEnumerator>(TEnumerator items) where TEnumerator : IEnumerator<T>
    {
        // Disposing the token deactivates the elements past the last one added; for example, 5 old
        // elements and 3 items leave the last 2 inactive.
        using (Clear())
        {
            while (items.MoveNext())
                Add(items.Current);
        }
    }
}
