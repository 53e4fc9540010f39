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
}
