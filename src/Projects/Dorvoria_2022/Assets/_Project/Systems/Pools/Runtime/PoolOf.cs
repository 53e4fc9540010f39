using UnityEngine;

namespace Rock.Pooling { }

/// <summary>Pool of instances of one template, kept by the <see cref="PoolContainer"/>.</summary>
public abstract class Pool<TTemplate> : Pool where TTemplate : MonoBehaviour
{
    public abstract void Initialize(TTemplate template);

    /// <summary>The pool of the template: the given one when set, else the container's pool (created on first use), stored in pool.</summary>
    public static TPool GetPool<TPool>(TTemplate template, ref TPool pool) where TPool : Pool<TTemplate>
    {
        if (pool == null)
            pool = PoolContainer.Instance.GetPool<TPool, TTemplate>(template);
        return pool;
    }
}

/// <summary>Pooled object which preloads its pool when asked.</summary>
public interface IPooledPreload
{
    void Preload();
}
