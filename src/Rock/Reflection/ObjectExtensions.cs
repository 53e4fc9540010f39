/// <summary>Type tests on any object.</summary>
public static class ObjectExtensions
{
    /// <summary>Casts the object when it is a T.</summary>
    public static bool TryCast<T>(this object obj, out T result)
    {
        if (obj is T value)
        {
            result = value;
            return true;
        }
        result = default;
        return false;
    }

    /// <summary>Casts the value to a type derived from its own when it is one.</summary>
    public static bool TryCast<TIn, TOut>(this TIn obj, out TOut result) where TOut : TIn => TryCast<TOut>(obj, out result);
}
