using UnityEngine;

/// <summary>An instance of a template set up with its data by <see cref="TemplateCollection"/>.</summary>
public interface ITemplateItem<TContext, TData>
{
    void Set(TContext context, TData data);
}

/// <summary>Sets up each instance of a template with its data (see TemplateCollection.EnsureItems).</summary>
public interface ITemplateInitializer<TData>
{
    void Setup(GameObject instance, TData data);
}
