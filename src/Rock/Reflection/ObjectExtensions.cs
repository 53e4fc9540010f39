/// <summary>Type tests on any object; raising an event that may have no handler.</summary>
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

    /// <summary>Casts the value, seen as a TIn, when it is a TOut.</summary>
    public static bool TryCast<TIn, TOut>(this TIn obj, out TOut result) => TryCast<TOut>(obj, out result);

    public static void Raise(this System.Action action) => action?.Invoke();
}
